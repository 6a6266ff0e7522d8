/*
 * Holds and loads code-generation templates. A TemplateCollection scans a store directory laid out
 * as store, action, language and then .tpl files. It makes one Template per file, with a random
 * name and the file's base name as title, and sorts the result by title. GetTemplate finds a
 * template by name or title, generates class source from its file, compiles it and returns an
 * instance of the compiled class. Template knows where its file sits under the template directory,
 * and TemplateSorter orders templates by title, ignoring case.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Collections;
using System.IO;
using System.Reflection;
using Belverel.SQLTools.Common.TemplateEngine;
using Belverel.SQLTools.Compiler;
using TemplateEngine = Belverel.SQLTools.Common.TemplateEngine;

namespace Belverel.SQLTools.Explorer
{
    public class TemplateCollection : CollectionBase
    {
        protected string _storeName = string.Empty;
        protected TemplateWriter templateWriter = new TemplateWriter();

        public string StoreName
        {
            get { return _storeName; }
        }

        /// <summary>
        /// Returns the first template in list order whose Name or Title equals the key, ignoring
        /// case, or null if none does.
        /// </summary>
        public Template this[string name]
        {
            get
            {
                foreach (Template t in List)
                {
                    if (string.Compare(t.Name, name, true) == 0 || string.Compare(t.Title, name, true) == 0) return t;
                }
                return null;
            }
        }

        public Template this[int index]
        {
            get { return (Template)InnerList[index]; }
        }

        public TemplateCollection()
        {
        }

        /// <summary>
        /// Load a Template Type From File
        /// </summary>
        /// <param name="t"></param>
        public TemplateCollection(Type t) : this(System.IO.Path.Combine(Global.TemplateDirectory, t.Name))
        {
        }

        /// <summary>
        /// A missing directory is created, so a new store starts empty; the store name is the last
        /// segment of the path.
        /// </summary>
        public TemplateCollection(string filePath) : this()
        {
            if (!Directory.Exists(filePath))
            {
                Directory.CreateDirectory(filePath);
            }

            DirectoryInfo directoryInfo = new DirectoryInfo(filePath);
            _storeName = directoryInfo.Name;

            foreach (string folder in Directory.GetDirectories(filePath))
            {
                DirectoryInfo folderInfo = new DirectoryInfo(folder);

                try
                {
                    // The folder name must parse as a TemplateAction, ignoring case; numeric names
                    // such as 2 also parse. A folder that does not parse throws into the empty
                    // catch and is skipped, and an error while scanning its language folders
                    // abandons the rest of that folder.
                    Template.TemplateAction action = (Template.TemplateAction)Enum.Parse(typeof(Template.TemplateAction), folderInfo.Name, true);

                    //Language Files
                    foreach (string subFolder in Directory.GetDirectories(folder))
                    {
                        string sLanguage = new DirectoryInfo(subFolder).Name;

                        foreach (string files in Directory.GetFiles(subFolder, "*.tpl"))
                        {
                            FileInfo fileInfo = new FileInfo(files);
                            // The name is "C" plus eight hex digits taken from a new Guid's hash,
                            // so it changes on every load. For SqlTable/CSharp/Insert.tpl the
                            // title is "Insert" and the file entry is "Insert.tpl".
                            string sName = "C" + Guid.NewGuid().GetHashCode().ToString("X8");
                            string sTitle = Path.GetFileNameWithoutExtension(fileInfo.Name);
                            string sFileEntry = Path.GetFileName(files);
                            this.InternalAdd(sName, sTitle, sLanguage, _storeName, sFileEntry, action);
                        }
                    }
                }
                catch
                {
                }
            }

            // The templates are sorted by title once after loading; later Add calls do not sort
            // again.
            Sort((IComparer)new TemplateSorter());
        }

        public void Sort()
        {
            InnerList.Sort((IComparer)new TemplateSorter());
        }

        /// <summary>
        /// Get a Template Script Action
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public TemplateEngine.StreamWriterTemplateBase GetTemplate(string name)
        {
            Template t = this[name];
            if (t == null)
            {
                foreach (Template t2 in List)
                {
                    if (string.Compare(t2.Title, name, true) == 0)
                    {
                        t = t2;
                        break;
                    }
                }
            }

            if (t != null)
            {
                // FileNameActual is relative to Global.TemplateDirectory. A missing file, a failed
                // compile or a missing instance all end in null.
                string templateFile = System.IO.Path.Combine(Global.TemplateDirectory, t.FileNameActual);

                if (File.Exists(templateFile))
                {
                    CodeCompiler codeCompiler = new CodeCompiler();

                    //Generate a Class string from Template
                    string sCode = codeCompiler.GenerateClass(templateFile);

                    //Compile Our Class
                    System.Text.StringBuilder sbOutput = new System.Text.StringBuilder();
                    Assembly assembly = codeCompiler.CompileClass(sCode, sbOutput);

                    if (assembly != null)
                    {
                        object newobject = codeCompiler.CreateInstance(assembly);
                        if (newobject != null)
                        {
                            // The as cast gives null when the compiled class is not a
                            // StreamWriterTemplateBase.
                            return newobject as TemplateEngine.StreamWriterTemplateBase;
                        }
                    }
                }
            }

            return null;
        }
        
        /// <summary>
        /// Sort Templates with a Comparer
        /// </summary>
        /// <param name="c"></param>
        public void Sort(IComparer c)
        {
            this.InnerList.Sort(c);
        }

        /// <summary>
        /// Get All Templates for an Action
        /// </summary>
        /// <param name="action"></param>
        /// <returns></returns>
        public TemplateCollection GetTemplates( Template.TemplateAction action)
        {
            // The new collection holds the same Template objects in their current order and has an
            // empty StoreName.
            TemplateCollection c = new TemplateCollection();
            foreach (Template t in List)
            {
                if (t.Action == action)
                {
                    c.InternalAdd(t);
                }
            }
            return c;
        }

        public int Add(string name, string title, string language, string store, string fileName, Template.TemplateAction action)
        {
            return Add(new Template(name,title, language, store, fileName, action));
        }
        
        public int Add(Template t)
        {
            return this.List.Add(t);
        }

        public int InternalAdd(string name, string title, string language, string store, string fileName, Template.TemplateAction action)
        {
            return InternalAdd(new Template(name, title, language, store, fileName, action));
        }
        
        public int InternalAdd(Template t)
        {
            return this.List.Add(t);
        }

        public void Remove(Template t)
        {
            this.List.Remove(t);
        }

    }

    public class Template
    {
        /// <summary>
        /// The names must match the action folder names on disk; the values after
        /// NewStoredProcedure continue from 2 to 5.
        /// </summary>
        public enum TemplateAction
        {
            None = 0,
            NewStoredProcedure = 1,
            SqlDatabase,
            SqlTable,
            SqlView,
            SqlStoredProcedure
        }

        protected string _name = string.Empty;
        protected string _title = string.Empty;
        protected string _lang = string.Empty;
        protected string _store = string.Empty;
        protected string _fileName = string.Empty;
        protected TemplateAction _action = TemplateAction.None;

        public string Name
        {
            get { return _name;}
            set { _name = value; }
        }

        public string Store
        {
            get { return _store; }
            set { _store = value; }
        }

        public string Title
        {
            get { return _title; }
            set { _title = value; }
        }

        public string Language
        {
            get { return _lang; }
            set { _lang = value; }
        }

        public string FileName
        {
            get { return _fileName; }
            set { _fileName = value ; }
        }

        public string FileNameActual
        {
            // Rebuilds the path the loader found: store MyStore, action SqlTable, language CSharp
            // and file Insert.tpl give MyStore\SqlTable\CSharp\Insert.tpl on Windows.
            get { return Path.Combine(_store, Path.Combine(Path.Combine(_action.ToString(), _lang), _fileName)); }
        }

        public TemplateAction Action
        {
            get { return _action; }
            set { _action = value ; }
        }

        public Template()
        {

        }

        public Template(string name, string title, string language, string store, string fileName, TemplateAction action)
        {
            Name = name;
            Title = title;
            Language = language;
            Store = store;
            FileName = fileName;
            Action = action;
        }
    }

    public class TemplateSorter : IComparer
    {
        public TemplateSorter()
        {

        }

        #region IComparer Members

        int IComparer.Compare(object o1, object o2)
        {
            // Compares titles ignoring case; passing objects that are not Template throws
            // InvalidCastException.
            return string.Compare(((Template)o1).Title, ((Template)o2).Title, true);
        }

        #endregion
    }
}
