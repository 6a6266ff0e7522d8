/*
 * Serves the change-set pages of the web console. Three detail actions build a view model from the
 * change set, its project and its step, and redirect to the unavailable page when any of them is
 * missing. Two table actions fetch the change set's data set as an XML stream, read the Schema
 * element into a column list, then read one page of row elements with helper readers. Each helper
 * consumes one element and stops on its end tag. The data-set result's Completed callback runs in
 * a finally block for the tables and after the file is written for the download.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web.Mvc;
using System.Xml;
using Belverel.Console.Library;
using Belverel.Console.Library.Interfaces;
using Belverel.Console.Web.Library;
using Belverel.Console.Web.Library.ViewModels;

namespace Belverel.Console.Web.Controllers
{
    [UserAuthorizeAttribute]
    public class ChangeSetsController : DefaultController
    {
        public ChangeSetsController(IServiceContainer container) : base(container) { }

        /// <summary>
        /// Shows an added change set. GetModel returns null when the change set, its project or its
        /// step can't be found, and the user is then redirected to the unavailable page with the
        /// middle route value fixed at 0.
        /// </summary>
        public ActionResult Added(long id, int step)
        {
            var model = GetModel(id, step);

            if (model != null)
                return View(model);

            return new RedirectResult(NavigateHelper.ToChangeSetUnavailable(id, 0, step));
        }


        /// <summary>
        /// Same lookup and fallback as Added, rendered with the Updated view.
        /// </summary>
        public ActionResult Updated(long id, int step)
        {
            var model = GetModel(id, step);

            if (model != null)
                return View(model);

            return new RedirectResult(NavigateHelper.ToChangeSetUnavailable(id, 0, step));
        }

        /// <summary>
        /// Same lookup and fallback as Added, rendered with the Deleted view.
        /// </summary>
        public ActionResult Deleted(long id, int step)
        {
            var model = GetModel(id, step);

            if (model != null)
                return View(model);

            return new RedirectResult(NavigateHelper.ToChangeSetUnavailable(id, 0, step));
        }

        /// <summary>
        /// Contact details are read from settings only once the settings service reports it is
        /// configured; otherwise the view gets an empty ErrorViewModel so it still renders.
        /// </summary>
        public ActionResult Unavailable(long id, int step)
        {
            if (Container.SettingsService.IsConfigured)
            {
                var model = new ErrorViewModel()
                {
                    Administrator = Container.SettingsService.GetSetting<string>(Belverel.Console.Library.Configuration.SettingKey.AdministratorContactName),
                    SupportPhone = Container.SettingsService.GetSetting<string>(Belverel.Console.Library.Configuration.SettingKey.SupportPhone),
                    SupportEmail = Container.SettingsService.GetSetting<string>(Belverel.Console.Library.Configuration.SettingKey.SupportEmail)
                };

                return View(model);
            }

            return View(new ErrorViewModel());
        }

        /// <summary>
        /// Returns one page of up to 30 rows whose element name equals name, for change set id.
        /// Total comes from the create attribute for "C" and the delete attribute for "D"; any
        /// other name leaves it at its default.
        /// </summary>
        public PartialViewResult DataTablePartialView(int id, int stepid, string name, int? page, string type)
        {
            var vm = new ChangeSetTableViewModel
            {
                PageSize = 30,
                StepID = stepid,
                Type = type
            };

            int rc = 0;

            // Number of matching rows to skip: page 3 gives 30 * 2 = 60, so rows 1 to 60 are
            // skipped and row 61 is the first shown. A missing page, or a page of 1 or lower,
            // starts at the first row.
            int start = (page.HasValue) ? vm.PageSize * (page.Value - 1) : 0;

            var result = Container.ChangeSetService.ChangeSetGetDataSet(id);
            try
            {
                using (XmlTextReader reader = new XmlTextReader(result.Stream))
                {
                    // A null resolver keeps the reader from fetching external resources referenced
                    // by the document.
                    reader.XmlResolver = null;

                    while (reader.Read())
                    {
                        if (reader.NodeType == XmlNodeType.Element)
                        {
                            if (reader.Name.Equals("ChangeSet"))
                            {
                                switch (name)
                                {
                                    case "C":
                                        // A missing attribute counts as 0; a non-numeric value
                                        // makes Convert.ToInt32 throw.
                                        vm.Total = Convert.ToInt32(reader.GetAttribute("create") ?? "0");
                                        break;
                                    case "D":
                                        vm.Total = Convert.ToInt32(reader.GetAttribute("delete") ?? "0");
                                        break;
                                }
                            }

                            if (reader.Name.Equals("Schema"))
                            {
                                // Columns must be filled before the first row is read, because
                                // ReadRow sizes each row from the column count; a row met before
                                // Schema would get zero slots.
                                ReadSchemaElement(reader, vm.Columns);
                            }

                            if (reader.Name.Equals(name))
                            {
                                rc++;

                                // With start 60, rc runs 1 to 60 here and each of those rows is
                                // skipped; its child elements are then read by the outer loop and
                                // only count again if they carry the same name.
                                if (start >= rc) continue;
                                vm.Rows.Add(ReadRow(reader, vm.Columns));

                                // Stops once the page is full, so later rows are never parsed.
                                if (vm.Rows.Count() >= vm.PageSize) 
                                    break;
                            }
                        }
                    }

                    return PartialView(vm);
                }
            }
            finally
            {
                // Runs after the reader is disposed, also when reading or conversion throws, so
                // the service learns the stream is finished.
                result.Completed();
            }
        }

        /// <summary>
        /// Same paging as DataTablePartialView, but only U elements are read, each into per-column
        /// before and after values, and Total comes from the update attribute.
        /// </summary>
        public PartialViewResult DataTableUpdatedPartialView(int id, int stepid, int? page)
        {
            var vm = new ChangeSetUpdatedTableViewModel
            {
                PageSize = 30,
                StepID = stepid
            };

            int rc = 0;

            int start = (page.HasValue) ? vm.PageSize * (page.Value - 1) : 0;

            var result = Container.ChangeSetService.ChangeSetGetDataSet(id);
            try
            {
                using (XmlTextReader reader = new XmlTextReader(result.Stream))
                {
                    reader.XmlResolver = null;

                    while (reader.Read())
                    {
                        if (reader.NodeType == XmlNodeType.Element)
                        {
                            if (reader.Name.Equals("ChangeSet"))
                            {
                                vm.Total = Convert.ToInt32(reader.GetAttribute("update") ?? "0");
                            }

                            if (reader.Name.Equals("Schema"))
                            {
                                ReadSchemaElement(reader, vm.Columns);
                            }

                            if (reader.Name.Equals("U"))
                            {
                                rc++;

                                if (start >= rc) continue;
                                vm.Rows.Add(ReadUpdatedRow(reader, vm.Columns));

                                if (vm.Rows.Count() >= vm.PageSize)
                                    break;
                            }
                        }
                    }

                    return PartialView(vm);
                }
            }
            finally
            {
                result.Completed();
            }
        }

        /// <summary>
        /// Streams the data set as a download named after the id, e.g. id 42 gives "42.xml"; the
        /// result object calls Completed once the response has been written.
        /// </summary>
        public ActionResult DownloadXML(int id)
        {
            return new ChangeSetFileStreamResult(Container.ChangeSetService.ChangeSetGetDataSet(id))
            {
                FileDownloadName = $"{id}.xml"
            };
        }

        

        #region Private Methods
        /// <summary>
        /// Looks up the change set with 0 as the middle argument, then its project and step. Both
        /// must exist or the method returns null, which the detail actions turn into a redirect.
        /// </summary>
        private ChangeSetViewModel GetModel(long instanceId, int stepId)
        {
            var changeSet = Container.ChangeSetService.ChangeSetGet(instanceId, 0, stepId);

            if (changeSet != null)
            {
                var project = Container.DataService.ProjectGet(changeSet.ProjectID);
                var step = Container.DataService.StepGet(changeSet.StepID);

                if (project != null && step != null)
                {
                    var vm = new ChangeSetViewModel(changeSet);
                    vm.ProjectName = project.Name;
                    vm.StepName = step.Name;

                    return vm;
                }
            }

            return null;
        }
        
        /// <summary>
        /// Appends one column per Column element under the current Schema element. Reading stops
        /// when the reader returns to the Schema element's depth, which is its end tag. A missing
        /// key attribute counts as false.
        /// </summary>
        private void ReadSchemaElement(XmlTextReader reader, List<ChangeSetColumnViewModel> columns)
        {
            int depth = reader.Depth;

            while (reader.Read())
            {
                if (reader.Depth == depth)
                    break;

                if (reader.NodeType == XmlNodeType.Element)
                {
                    if (reader.Name.Equals("Column"))
                    {
                        var schemaName = reader.GetAttribute("name");
                        var key = reader.GetAttribute("key") ?? bool.FalseString;
                        var schemaType = reader.GetAttribute("type");

                        columns.Add(new ChangeSetColumnViewModel
                        {
                            Name = schemaName,
                            Type = schemaType,
                            Key = BooleanHelper.GetBoolValue(key)
                        });
                    }
                }
            }
        }

        /// <summary>
        /// Builds one row as an object array with a slot per schema column, filled in document
        /// order from the V children of the current row element. A V with n="1" leaves its slot
        /// null, and V elements past the column count are not stored.
        /// </summary>
        private object[] ReadRow(XmlTextReader reader, List<ChangeSetColumnViewModel> schema)
        {
            var vm = new object[schema.Count];

            var i = 0;
            var depth = reader.Depth;
            // Set after ReadElementContentAsString, which already moves the reader past the
            // value's end tag onto the next node. Calling Read again would skip that node, which
            // could be the next V.
            var advanced = false;

            while (advanced || reader.Read())
            {
                advanced = false;

                if (reader.Depth == depth)
                    break;

                if (reader.NodeType == XmlNodeType.Element)
                {
                    if (reader.Name.Equals("V"))
                    {
                        var dbnull = reader.GetAttribute("n");

                        //Check for DBNULL
                        if (dbnull != null && dbnull.Equals("1"))
                        {
                            // The index still advances so the next value lines up with the next
                            // column.
                            i++;
                            continue;
                        }

                        if (i < schema.Count)
                        {
                            switch (schema[i].Type) {
                                case "System.Int32[]":
                                    vm[i] = String.Join(";", ReadIntArray(reader));
                                    break;
                                case "System.String[]":
                                    vm[i] = String.Join(";", ReadStringArray(reader));
                                    break;
                                case "Belverel.DataSync.Date":
                                    var dsDatetime = reader.ReadElementContentAsString();
                                    advanced = true;

                                    // An empty date leaves the slot null; otherwise it is parsed
                                    // and shown as a short date in the current culture.
                                    if (string.IsNullOrEmpty(dsDatetime))
                                        break;

                                    vm[i] = DateTime.Parse(dsDatetime).ToShortDateString();
                                    break;
                                default:
                                    // Any other type name is resolved by
                                    // DataTypeConverter.GetType, and the element text is converted
                                    // to that type.
                                    vm[i] = DataSchemaTypeConverter.ConvertTo(reader.ReadElementContentAsString(), DataTypeConverter.GetType(schema[i].Type));
                                    advanced = true;
                                    break;

                            }
                        }

                        i++;
                    }
                }
            }

            return vm;
        }

        /// <summary>
        /// Builds one row of an update. V children are unchanged values kept as BeforeValue only.
        /// UV children are changed values whose before and after parts come from ReadUpdatedValue.
        /// Slots stay aligned with schema columns through the running index.
        /// </summary>
        private ChangeSetUpdatedValueViewModel[] ReadUpdatedRow(XmlTextReader reader, List<ChangeSetColumnViewModel> schema)
        {
            var vm = new ChangeSetUpdatedValueViewModel[schema.Count];

            var i = 0;
            var depth = reader.Depth;
            var advanced = false;

            while (advanced || reader.Read())
            {
                advanced = false;

                if (reader.Depth == depth)
                    break;

                if (reader.NodeType == XmlNodeType.Element)
                {
                    //Process Value
                    if (reader.Name.Equals("V"))
                    {
                        var dbnull = reader.GetAttribute("n");
                        bool isDbNull = dbnull != null && dbnull.Equals("1");
                        
                        if (i < schema.Count)
                        {
                            //Check for DBNULL
                            if (isDbNull)
                            {
                                // A null unchanged value still gets an empty view model rather
                                // than a null slot.
                                vm[i] = new ChangeSetUpdatedValueViewModel();
                                i++;
                                continue;
                            }

                            switch (schema[i].Type)
                            {
                                case "System.Int32[]":
                                    vm[i] = new ChangeSetUpdatedValueViewModel
                                    {
                                        BeforeValue = String.Join(";", ReadIntArray(reader))
                                    };
                                    break;
                                case "System.String[]":
                                    vm[i] = new ChangeSetUpdatedValueViewModel
                                    {
                                        BeforeValue = String.Join(";", ReadStringArray(reader))
                                    };
                                    break;
                                case "Belverel.DataSync.Date":
                                    var dsDatetime = reader.ReadElementContentAsString();
                                    advanced = true;

                                    // An empty date leaves the slot null, yet the index still
                                    // advances after the switch.
                                    if (string.IsNullOrEmpty(dsDatetime))
                                        break;

                                    vm[i] = new ChangeSetUpdatedValueViewModel
                                    {
                                        BeforeValue = DateTime.Parse(dsDatetime).ToShortDateString()
                                    };

                                    break;
                                default:
                                    vm[i] = new ChangeSetUpdatedValueViewModel
                                    {
                                        BeforeValue = DataSchemaTypeConverter.ConvertTo(reader.ReadElementContentAsString(), DataTypeConverter.GetType(schema[i].Type))
                                    };
                                    advanced = true;
                                    break;
                            }

                            i++;
                        }
                    }
                    //Process Updated Value
                    else if (reader.Name.Equals("UV"))
                    {
                        if (i < schema.Count)
                            vm[i] = ReadUpdatedValue(reader, schema[i]);

                        i++;
                    }
                }
            }

            return vm;
        }

        /// <summary>
        /// Reads the children of the current UV element into one view model marked Changed,
        /// stopping at the UV end tag. B children set BeforeValue and A children set AfterValue,
        /// other children are ignored, and a child with n="1" sets its side to null.
        /// </summary>
        private ChangeSetUpdatedValueViewModel ReadUpdatedValue(XmlTextReader reader, ChangeSetColumnViewModel schemaitem)
        {
            var vm = new ChangeSetUpdatedValueViewModel
            {
                Changed = true
            };

            var depth = reader.Depth;
            var advanced = false;

            while (advanced || reader.Read())
            {
                advanced = false;

                if (reader.Depth == depth)
                    break;

                if (reader.NodeType != XmlNodeType.Element) 
                    continue;

                var beforeValue = reader.Name.Equals("B");
                var afterValue = reader.Name.Equals("A");

                if (!beforeValue && !afterValue) 
                    continue;

                var dbnull = reader.GetAttribute("n");

                //Check for DBNULL
                if (dbnull != null && dbnull.Equals("1"))
                {
                    if (beforeValue)
                        vm.BeforeValue = null;
                    else if(afterValue)
                        vm.AfterValue = null;

                    continue;
                }

                switch (schemaitem.Type)
                {
                    case "System.Int32[]":
                        if (beforeValue)
                            vm.BeforeValue = String.Join(";", ReadIntArray(reader));

                        if (afterValue)
                            vm.AfterValue = String.Join(";", ReadIntArray(reader));

                        break;
                    case "System.String[]":
                        if (beforeValue)
                            vm.BeforeValue = String.Join(";", ReadStringArray(reader));

                        if (afterValue)
                            vm.AfterValue = String.Join(";", ReadStringArray(reader));

                        break;
                    case "Belverel.DataSync.Date":

                        // In C#, continue inside this switch continues the while loop. Because
                        // advanced is already set, the node after the empty date is not skipped.
                        var dsDatetime = reader.ReadElementContentAsString();
                        advanced = true;
                        if (string.IsNullOrEmpty(dsDatetime))
                            continue;
                        
                        if (beforeValue)
                            vm.BeforeValue = DateTime.Parse(dsDatetime).ToShortDateString();

                        if (afterValue)
                            vm.AfterValue = DateTime.Parse(dsDatetime).ToShortDateString();

                        break;
                    default:
                        if (beforeValue)
                            vm.BeforeValue = DataSchemaTypeConverter.ConvertTo(reader.ReadElementContentAsString(), DataTypeConverter.GetType(schemaitem.Type));

                        if (afterValue)
                            vm.AfterValue = DataSchemaTypeConverter.ConvertTo(reader.ReadElementContentAsString(), DataTypeConverter.GetType(schemaitem.Type));

                        // Both sides are read with ReadElementContentAsString, so the reader
                        // already sits on the next node either way.
                        advanced = true;
                        break;
                }
            }

            return vm;
        }

        /// <summary>
        /// Collects the text of each S child of the current element until its end tag. The reader
        /// is left on that end tag, which is why callers don't set advanced after it.
        /// </summary>
        private string[] ReadStringArray(XmlTextReader reader)
        {
            var list = new List<String>();

            var depth = reader.Depth;
            var advanced = false;

            while (advanced || reader.Read())
            {
                advanced = false;

                if (reader.Depth == depth)
                    break;

                if (reader.NodeType == XmlNodeType.Element)
                {
                    if (reader.Name.Equals("S"))
                    {
                        list.Add(reader.ReadElementContentAsString());
                        advanced = true;
                    }
                }
            }

            return list.ToArray();
        }

        private int[] ReadIntArray(XmlTextReader reader)
        {
            var list = new List<int>();

            var depth = reader.Depth;
            var advanced = false;

            while (advanced || reader.Read())
            {
                advanced = false;

                if (reader.Depth == depth)
                    break;

                if (reader.NodeType == XmlNodeType.Element)
                {
                    if (reader.Name.Equals("I"))
                    {
                        list.Add(reader.ReadElementContentAsInt());
                        advanced = true;
                    }
                }
            }

            return list.ToArray();
        }

        
        #endregion

        /// <summary>
        /// Wraps a data-set result as a text/xml file download and calls its Completed callback
        /// after the stream has been written to the response.
        /// </summary>
        private class ChangeSetFileStreamResult : FileStreamResult
        {
            private Action Completed;
            
            public ChangeSetFileStreamResult(ChangeSetResult result) : base(result.Stream, "text/xml")
            {
                Completed = result.Completed;
            }

            public override void ExecuteResult(ControllerContext context)
            {
                base.ExecuteResult(context);

                // Cleared after the call, so running the result again does not call Completed a
                // second time.
                if (Completed != null)
                {
                    Completed();
                    Completed = null;
                }
            }

        }
    }
}
