/*
 * Builds Method descriptions of three default kinds, ID enumerator, specific finder and finder,
 * for an Entity. The source can be the entity's own columns, a caller's SQL query, a stored
 * procedure, or a web service method found by reflection. For database sources the SELECT text is
 * assembled here, with names quoted by QualifyName and placeholders from QualifyParameter, and
 * stored as RdbCommandText and RdbCommandType properties; stored procedures instead store their
 * qualified name with the StoredProcedure type. Input parameters are paired with filters from
 * AddFilter and linked to key columns by AssignIdentiferProperty. StartQuoteChar, EndQuoteChar and
 * ParameterMarker must be set, for example through the provider constructor, before any call that
 * builds SQL.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Reflection;
using System.Data.OracleClient;
using Belverel.BDC.Common;
using System.Text;
using DatabaseSchema.SqlSchemaNavigator;
using System.Text.RegularExpressions;

namespace Belverel.BDC.Common
{
    public class MethodHelper
    {
        /// <summary>
        /// Strings placed around quoted identifiers, and the placeholder pattern for parameters.
        /// All three stay null with the parameterless constructor until set.
        /// </summary>
        private string _startQuoteChar;
        private string _endQuoteChar;
        private string _parameterMarker;

        public string ParameterMarker
        {
            get { return _parameterMarker; }
            set { _parameterMarker = value; }
        }

        public string StartQuoteChar
        {
            get { return _startQuoteChar; }
            set { _startQuoteChar = value; }
        }

        public string EndQuoteChar
        {
            get { return _endQuoteChar; }
            set { _endQuoteChar = value; }
        }

        public MethodHelper()
        { 
        }

        /// <summary>
        /// Takes the quote strings and parameter marker from the schema provider, so generated SQL
        /// follows that database's syntax.
        /// </summary>
        public MethodHelper(ISqlSchemaProvider provider)
        {
            StartQuoteChar = provider.StartQuoteChar;
            EndQuoteChar = provider.EndQuoteChar;
            ParameterMarker = provider.ParameterMarker;
        }

        /// <summary>
        /// Creates the default ID Enumerator method.
        /// </summary>
        /// <param name="e">A <see cref="Entity"/> to create an ID Enumerator Method for</param>
        /// <returns>The ID Enumerator <see cref="Method"/></returns>
        public Method CreateDefaultIDEnumeratorMethod(Entity e)
        {
            // Named from the entity name, so entity 'Customer' gives 'Get_Customer_Ids', and
            // returns only the identifier columns as a collection.
            Method m = new Method();
            m.TypeOfMethod = Method.MethodType.IdEnumerator;
            m.Name = string.Format("Get_{0}_Ids", e.Name);
            m.IsCollection = true;
            foreach (EntityColumn c in e.Identifiers)
            {
                m.ReturnColumns.Add(c);
            }

            // Only Database entities get command text. For Unknown, WebService or any other type
            // the method carries just its return columns.
            switch (e.SystemType)
            {
                case Entity.EntitySystemType.Unknown:
                    break;
                case Entity.EntitySystemType.Database:
                    // For identifiers 'Id' and 'Order No' with quotes '[' and ']', this yields
                    // 'SELECT Id, [Order No]', a new line, then 'FROM ' followed by
                    // SourceObjectName appended as given, without quoting.
                    StringBuilder s = new StringBuilder();
                    
                    s.Append("SELECT ");
                    bool comma = false;
                    foreach (EntityColumn c in e.Identifiers)
                    {
                        if (comma) s.Append(", ");
                        s.Append(QualifyName(c.OriginalName));
                        comma = true;
                    }

                    s.Append("\r\nFROM ");
                    s.Append(e.SourceObjectName);

                    m.Properties.Add(new Property("RdbCommandText", "System.String", s.ToString()));
                    m.Properties.Add(new Property("RdbCommandType", "System.Data.CommandType", "Text"));
                    break;
                case Entity.EntitySystemType.WebService:
                    break;
                default:
                    break;
            }

            return m;
            
        }

        /// <summary>
        /// Creates the default ID Enumerator method.
        /// </summary>
        /// <param name="e">A <see cref="Entity"/> to create an ID Enumerator Method for</param>
        /// <returns>The ID Enumerator <see cref="Method"/></returns>
        public Method CreateDefaultIDEnumeratorMethod(Entity e, string query)
        {
            // Same as the entity-based overload, except the FROM clause wraps query as a derived
            // table named X. The identifier names must therefore be columns that query returns.
            Method m = new Method();
            m.TypeOfMethod = Method.MethodType.IdEnumerator;
            m.Name = string.Format("Get_{0}_Ids", e.Name);
            m.IsCollection = true;
            foreach (EntityColumn c in e.Identifiers)
            {
                m.ReturnColumns.Add(c);
            }

            switch (e.SystemType)
            {
                case Entity.EntitySystemType.Unknown:
                    break;
                case Entity.EntitySystemType.Database:
                    StringBuilder s = new StringBuilder();

                    s.Append("SELECT ");
                    bool comma = false;
                    foreach (EntityColumn c in e.Identifiers)
                    {
                        if (comma) s.Append(", ");
                        s.Append(QualifyName(c.OriginalName));
                        comma = true;
                    }

                    s.Append("\r\nFROM ");
                    // The result reads 'FROM ', then a new line, then '( query ) X'.
                    s.AppendFormat("\r\n( {0} ) X", query);

                    m.Properties.Add(new Property("RdbCommandText", "System.String", s.ToString()));
                    m.Properties.Add(new Property("RdbCommandType", "System.Data.CommandType", "Text"));
                    break;
                case Entity.EntitySystemType.WebService:
                    break;
                default:
                    break;
            }

            return m;

        }
        /// <summary>
        /// Creates the default specific finder method.
        /// </summary>
        /// <param name="e">A <see cref="Entity"/> to create the specific finder for</param>
        /// <returns>The specific finder <see cref="Method"/></returns>
        public Method CreateDefaultSpecificFinderMethod(Entity e)
        {
            // Named 'Get_' plus the entity name, returns every entity column, and is marked as not
            // a collection.
            Method m = new Method();
            m.TypeOfMethod = Method.MethodType.SpecificFinder;
            m.Name = string.Format("Get_{0}", e.Name);
            m.IsCollection = false;
            foreach (EntityColumn c in e.Columns)
            {
                m.ReturnColumns.Add(c);
            }

            switch (e.SystemType)
            {
                case Entity.EntitySystemType.Unknown:
                    break;
                case Entity.EntitySystemType.Database:
                    StringBuilder s = new StringBuilder();

                    s.Append("SELECT ");
                    bool comma = false;
                    foreach (EntityColumn c in e.Columns)
                    {
                        if (comma) s.Append(", ");
                        s.Append(QualifyName(c.OriginalName));
                        comma = true;
                    }

                    s.Append("\r\nFROM ");
                    s.Append(e.SourceObjectName);

                    // Each identifier adds one equality term, joined by AND. With identifiers Id
                    // and 'Order No', marker '@{0}' and quotes '[' ']' the clause is 'WHERE Id =
                    // @Id AND [Order No] = @Order_No'. With a one-character marker such as '?'
                    // each right side is just '?'.
                    s.Append("\r\nWHERE ");
                    comma = false;
                    foreach (EntityColumn c in e.Identifiers)
                    {
                        if (comma) s.Append(" AND ");
                        s.AppendFormat("{0} = {1}", QualifyName(c.OriginalName), QualifyParameter(c.OriginalName));
                        comma = true;
                    }

                    m.Properties.Add(new Property("RdbCommandText", "System.String", s.ToString()));
                    m.Properties.Add(new Property("RdbCommandType", "System.Data.CommandType", "Text"));
                    break;
                case Entity.EntitySystemType.WebService:
                    break;
                default:
                    break;
            }

            // Each identifier gets a filter and an input parameter, matching the terms of the
            // WHERE clause.
            foreach (EntityColumn id in e.Identifiers)
            {
                // This loop runs for every SystemType, not only Database. The filter name and
                // AssociatedFilter use the original column name, while the parameter name has
                // spaces turned into underscores to match the placeholder.
                Filter filter = new Filter();
                filter.Properties = Filter.GetDefaultProperties();
                filter.Type = "Comparison";
                filter.Name = id.OriginalName;
                m.Filters.Add(filter);

                Parameter inputParameter = new Parameter();
                inputParameter.Name = QualifyParameterName(id.OriginalName);
                inputParameter.IdentifierName = id.OriginalName;
                inputParameter.SystemTypeName = id.SystemTypeName;
                inputParameter.AssociatedFilter = id.OriginalName;
                m.InputParameters.Add(inputParameter);
            }
            return m;
        }

        /// <summary>
        /// Creates the default specific finder method.
        /// </summary>
        /// <param name="e">A <see cref="Entity"/> to create the specific finder for</param>
        /// <returns>The specific finder <see cref="Method"/></returns>
        public Method CreateDefaultSpecificFinderMethod(Entity e, string query)
        {
            // Same shape as the entity-based specific finder, with the FROM clause replaced by '(
            // query ) X', so the WHERE terms filter the query's rows.
            Method m = new Method();
            m.TypeOfMethod = Method.MethodType.SpecificFinder;
            m.Name = string.Format("Get_{0}", e.Name);
            m.IsCollection = false;
            foreach (EntityColumn c in e.Columns)
            {
                m.ReturnColumns.Add(c);
            }

            switch (e.SystemType)
            {
                case Entity.EntitySystemType.Unknown:
                    break;
                case Entity.EntitySystemType.Database:
                    StringBuilder s = new StringBuilder();

                    s.Append("SELECT ");
                    bool comma = false;
                    foreach (EntityColumn c in e.Columns)
                    {
                        if (comma) s.Append(", ");
                        s.Append(QualifyName(c.OriginalName));
                        comma = true;
                    }

                    s.Append("\r\nFROM ");
                    s.AppendFormat("\r\n( {0} ) X", query);

                    s.Append("\r\nWHERE ");
                    comma = false;
                    foreach (EntityColumn c in e.Identifiers)
                    {
                        if (comma) s.Append(" AND ");
                        s.AppendFormat("{0} = {1}", QualifyName(c.OriginalName), QualifyParameter(c.OriginalName));
                        comma = true;
                    }

                    m.Properties.Add(new Property("RdbCommandText", "System.String", s.ToString()));
                    m.Properties.Add(new Property("RdbCommandType", "System.Data.CommandType", "Text"));
                    break;
                case Entity.EntitySystemType.WebService:
                    break;
                default:
                    break;
            }

            // As in the other specific finder, each identifier gets one Comparison filter and one
            // input parameter, whatever the SystemType.
            foreach (EntityColumn id in e.Identifiers)
            {
                Filter filter = new Filter();
                filter.Properties = Filter.GetDefaultProperties();
                filter.Type = "Comparison";
                filter.Name = id.OriginalName;
                m.Filters.Add(filter);

                Parameter inputParameter = new Parameter();
                inputParameter.Name = QualifyParameterName(id.OriginalName);
                inputParameter.IdentifierName = id.OriginalName;
                inputParameter.SystemTypeName = id.SystemTypeName;
                inputParameter.AssociatedFilter = id.OriginalName;
                m.InputParameters.Add(inputParameter);
            }
            return m;
        }

        /// <summary>
        /// Creates the default finder method.
        /// </summary>
        /// <param name="e">A <see cref="Entity"/> to create the finder for</param>
        /// <returns>The finder <see cref="Method"/></returns>
        public Method CreateDefaultFinderMethod(Entity e)
        {
            // Delegates with an empty filter list, so the SELECT has no WHERE clause and the
            // method has no filters or input parameters.
            return CreateDefaultFinderMethod(e, new List<EntityColumn>());
        }

        /// <summary>
        /// Creates the default finder method.
        /// </summary>
        /// <param name="e">A <see cref="Entity"/> to create the finder for</param>
        /// <returns>The finder <see cref="Method"/></returns>
        public Method CreateDefaultFinderMethod(Entity e, List<EntityColumn> filterColumns)
        {
            Method m = new Method();
            m.TypeOfMethod = Method.MethodType.Finder;
            m.Name = string.Format("Get_{0}_List", e.Name);
            m.IsCollection = true;
            // Return columns
            foreach (EntityColumn c in e.Columns)
            {
                m.ReturnColumns.Add(c);
            }

            // filterColumns is read only in the Database case, where it must not be null because
            // its Count is taken.
            switch (e.SystemType)
            {
                case Entity.EntitySystemType.Unknown:
                    break;

                case Entity.EntitySystemType.Database:
                    StringBuilder s = new StringBuilder();

                    s.Append("SELECT ");
                    bool comma = false;
                    foreach (EntityColumn c in e.Columns)
                    {
                        if (comma) s.Append(", ");
                        s.Append(QualifyName(c.OriginalName));
                        comma = true;
                    }

                    s.Append("\r\nFROM ");
                    s.Append(e.SourceObjectName);

                    if (filterColumns.Count > 0)
                    {
                        // Each filter column adds a LIKE term, joined by AND. For column 'Name'
                        // with marker '@{0}' this gives 'WHERE Name LIKE @Name'.
                        s.Append("\r\nWHERE ");
                        comma = false;
                        foreach (EntityColumn c in filterColumns)
                        {
                            if (comma) s.Append(" AND ");
                            // QualifyParameter turns spaces into underscores, as QualifyParameterName
                            // does for the input parameter, so the two names match.
                            s.AppendFormat("{0} LIKE {1}", QualifyName(c.OriginalName), QualifyParameter(c.OriginalName));
                            comma = true;
                        }
                    }

                    // Filters are created only for System.String columns, as Wildcard because this
                    // is a Finder, and for System.Int32 columns, as Comparison. For any other type
                    // AddFilter adds nothing and returns an empty string, which becomes the
                    // parameter's AssociatedFilter.
                    foreach (EntityColumn col in filterColumns)
                    {
                        string filterName = AddFilter(m, col, Method.MethodType.Finder);
                        // The parameter takes the column's SystemTypeName and the underscored name
                        // used in the LIKE placeholder.
                        Parameter p = new Parameter(QualifyParameterName(col.OriginalName), col.SystemTypeName);
                        if (p != null)
                        {
                            p.AssociatedFilter = filterName;
                            AssignIdentiferProperty(m, col.OriginalName, p);
                            m.InputParameters.Add(p);
                        }
                    }

                    m.Properties.Add(new Property("RdbCommandText", "System.String", s.ToString()));
                    m.Properties.Add(new Property("RdbCommandType", "System.Data.CommandType", "Text"));

                    break;
                case Entity.EntitySystemType.WebService:
                    break;

                default:
                    break;
            }

            return m;
        }

        /// <summary>
        /// Creates the default finder method.
        /// </summary>
        /// <param name="e">A <see cref="Entity"/> to create the finder for</param>
        /// <returns>The finder <see cref="Method"/></returns>
        public Method CreateDefaultFinderMethod(Entity e, string sql)
        {
            // For Database entities the caller's sql is stored unchanged as the command text. No
            // filters or input parameters are created.
            Method m = new Method();
            m.TypeOfMethod = Method.MethodType.Finder;
            m.Name = string.Format("Get_{0}_List", e.Name);
            m.IsCollection = true;
            // Return columns
            foreach (EntityColumn c in e.Columns)
            {
                m.ReturnColumns.Add(c);
            }

            switch (e.SystemType)
            {
                case Entity.EntitySystemType.Unknown:
                    break;
                case Entity.EntitySystemType.Database:

                    m.Properties.Add(new Property("RdbCommandText", "System.String", sql));
                    m.Properties.Add(new Property("RdbCommandType", "System.Data.CommandType", "Text"));
                    break;
                case Entity.EntitySystemType.WebService:
                    break;
                default:
                    break;
            }

            return m;
        }

        /// <summary>
        /// Creates the default finder method.
        /// </summary>
        /// <param name="e">A <see cref="Entity"/> to create the finder for</param>
        /// <returns>The finder <see cref="Method"/></returns>
        public Method CreateDefaultFinderMethod(Entity e, string sql, List<EntityColumn> filterColumns)
        {
            Method m = new Method();
            m.TypeOfMethod = Method.MethodType.Finder;
            m.Name = string.Format("Get_{0}_List", e.Name);
            m.IsCollection = true;
            // Return columns
            foreach (EntityColumn c in e.Columns)
            {
                m.ReturnColumns.Add(c);
            }

            switch (e.SystemType)
            {
                case Entity.EntitySystemType.Unknown:
                    break;

                case Entity.EntitySystemType.Database:
                    StringBuilder s = new StringBuilder();

                    // With filter columns, sql becomes a derived table named X and each column
                    // adds a LIKE term, as in 'SELECT * FROM ( sql ) X', a new line, then 'WHERE
                    // Name LIKE @Name'. Without filter columns sql is used unchanged.
                    if (filterColumns.Count > 0)
                    {
                        s.AppendFormat("SELECT * FROM ( {0} ) X", sql);

                        s.Append("\r\nWHERE ");

                        bool comma = false;
                        foreach (EntityColumn c in filterColumns)
                        {
                            if (comma) s.Append(" AND ");
                            s.AppendFormat("{0} LIKE {1}", QualifyName(c.OriginalName), QualifyParameter(c.OriginalName));
                            comma = true;
                        }
                    }
                    else
                    {
                        s.Append(sql);
                    }

                    // Same filter and parameter pairing as the column-based finder.
                    foreach (EntityColumn col in filterColumns)
                    {
                        string filterName = AddFilter(m, col, Method.MethodType.Finder);
                        Parameter p = new Parameter(QualifyParameterName(col.OriginalName), col.SystemTypeName);
                        if (p != null)
                        {
                            p.AssociatedFilter = filterName;
                            AssignIdentiferProperty(m, col.OriginalName, p);
                            m.InputParameters.Add(p);
                        }
                    }

                    m.Properties.Add(new Property("RdbCommandText", "System.String", s.ToString()));
                    m.Properties.Add(new Property("RdbCommandType", "System.Data.CommandType", "Text"));
                    break;
                case Entity.EntitySystemType.WebService:
                    break;

                default:
                    break;
            }

            return m;
        }

        /// <summary>
        /// Creates the default finder method.
        /// </summary>
        /// <param name="e">A <see cref="Entity"/> to create the finder for</param>
        /// <returns>The finder <see cref="Method"/></returns>
        public Method CreateDefaultFinderMethod(Entity e, SqlProcedure procedure)
        {
            Method m = new Method();
            m.TypeOfMethod = Method.MethodType.Finder;
            m.Name = string.Format("Get_{0}_List", e.Name);
            m.IsCollection = true;
            // Return columns come from running the procedure for its result schema, not from the
            // entity's columns (see AddReturnColumns). They must be in place before
            // AssignIdentiferProperty runs below.
            AddReturnColumns(procedure, m, e);

            // Each procedure parameter, with its leading '@' removed, becomes an input parameter
            // typed by its CLR type. String parameters get a Wildcard filter and Int32 parameters
            // a Comparison filter.
            foreach (SqlParameter p in procedure.Parameters)
            {
                string pName = StripProcedureParameterName(p.Name);
                string filterName = AddFilter(m, p, Method.MethodType.Finder);
                Parameter inputParameter = new Parameter(pName, p.DataType.ClrType.FullName);
                if (inputParameter != null)
                {
                    inputParameter.AssociatedFilter = filterName;
                    AssignIdentiferProperty(m, pName, inputParameter);
                    m.InputParameters.Add(inputParameter);
                }
            }

            // The command text is the procedure's qualified name, with type StoredProcedure, so no
            // SELECT is built and the quote settings are not used.
            m.Properties.Add(new Property("RdbCommandText", "System.String", procedure.ToQualifiedName()));
            m.Properties.Add(new Property("RdbCommandType", "System.Data.CommandType", "StoredProcedure"));
            return m;
        }


        /// <summary>
        /// Creates the default specific finder method.
        /// </summary>
        /// <param name="e">A <see cref="Entity"/> to create the default finder method for</param>
        /// <returns>The specific finder <see cref="Method"/></returns>
        public Method CreateDefaultSpecificFinderMethod(Entity e, SqlProcedure procedure)
        {
            Method m = new Method();
            m.TypeOfMethod = Method.MethodType.SpecificFinder;
            m.Name = string.Format("Get_{0}", e.Name);
            m.IsCollection = false;
            AddReturnColumns(procedure, m, e);

            foreach (SqlParameter p in procedure.Parameters)
            {
                string pName = StripProcedureParameterName(p.Name);
                // Passing SpecificFinder makes string parameters use Comparison filters instead of
                // Wildcard.
                string filterName = AddFilter(m, p, Method.MethodType.SpecificFinder);
                Parameter inputParameter = new Parameter(pName, p.DataType.ClrType.FullName);
                if (inputParameter != null)
                {
                    inputParameter.AssociatedFilter = filterName;
                    AssignIdentiferProperty(m, pName, inputParameter);
                    m.InputParameters.Add(inputParameter);
                }
            }

            m.Properties.Add(new Property("RdbCommandText", "System.String", procedure.ToQualifiedName()));
            m.Properties.Add(new Property("RdbCommandType", "System.Data.CommandType", "StoredProcedure"));
            return m;
        }

        /// <summary>
        /// Creates the default ID Enumerator method.
        /// </summary>
        /// <param name="e">A <see cref="Entity"/> to create the default ID Enumerator method for</param>
        /// <returns>The ID Enumerator <see cref="Method"/></returns>
        public Method CreateDefaultIDEnumeratorMethod(Entity e, SqlProcedure procedure)
        {
            Method m = new Method();
            m.TypeOfMethod = Method.MethodType.IdEnumerator;
            m.Name = string.Format("Get_{0}_Ids", e.Name);
            m.IsCollection = true;
            AddReturnColumns(procedure, m, e);

            // Parameters are added without filters, so no AssociatedFilter is assigned here.
            foreach (SqlParameter p in procedure.Parameters)
            {
                string pName = StripProcedureParameterName(p.Name);
                Parameter inputParameter = new Parameter(pName, p.DataType.ClrType.FullName);
                if (inputParameter != null)
                {
                    AssignIdentiferProperty(m, pName, inputParameter);
                    m.InputParameters.Add(inputParameter);
                }
            }

            m.Properties.Add(new Property("RdbCommandText", "System.String", procedure.ToQualifiedName()));
            m.Properties.Add(new Property("RdbCommandType", "System.Data.CommandType", "StoredProcedure"));

            return m;
        }

        /// <summary>
        /// Scans the return columns in order. At the first key column whose OriginalName equals
        /// inputParameter.Name ignoring case, it copies that name into IdentifierName; with no
        /// match IdentifierName keeps its prior value. It depends on ReturnColumns and their IsKey
        /// flags being filled first, which is why each caller adds return columns before
        /// parameters.
        /// </summary>
        private static void AssignIdentiferProperty(Method m, string parameterName, Parameter inputParameter)
        {
            foreach (EntityColumn column in m.ReturnColumns)
            {
                if (column.IsKey)
                {
                    if (String.Compare(column.OriginalName, inputParameter.Name, true) == 0)
                    {
                        inputParameter.IdentifierName = column.OriginalName;
                        break;
                    }
                }
            }
        }

        private string AddFilter(Method m, SqlParameter p, Method.MethodType typeOfMethod)
        {
            // Chooses the filter by the parameter's CLR type name: System.String gets Comparison
            // for a specific finder and Wildcard otherwise, and System.Int32 always gets
            // Comparison. Other types get no filter and an empty name. The filter name is the
            // parameter name without its leading '@'.
            string clrType = p.DataType.ClrType.FullName;
            string filterName = string.Empty;
            string name = StripProcedureParameterName(p.Name);
            if (clrType == "System.String")
            {
                Filter filter = new Filter();
                filter.Name = name;
                switch (typeOfMethod)
                {
                    case Method.MethodType.SpecificFinder:
                        filter.Type = "Comparison";
                        break;
                    default:
                        filter.Type = "Wildcard";
                        break;
                }

                filter.Properties = Filter.GetDefaultProperties();
                m.Filters.Add(filter);
                filterName = filter.Name;
            }

            if (clrType == "System.Int32")
            {
                Filter filter = new Filter();
                filter.Name = name;
                filter.Type = "Comparison";
                filter.Properties = Filter.GetDefaultProperties();
                m.Filters.Add(filter);
                filterName = filter.Name;
            }

            return filterName;
        }

        private string AddFilter(Method m, EntityColumn p, Method.MethodType typeOfMethod)
        {
            // Same type rules as the SqlParameter overload, using the column's SystemTypeName.
            string clrType = p.SystemTypeName;
            string filterName = string.Empty;
            // The filter name has spaces removed.
            string name = StripProcedureParameterName(p.OriginalName).Replace(" ", string.Empty);
            
            // For column 'Order No' the filter is named 'OrderNo', while QualifyParameterName
            // names the parameter 'Order_No'. The parameter still reaches the filter through
            // AssociatedFilter, which is set from this return value.
            if (clrType == "System.String")
            {
                Filter filter = new Filter();
                filter.Name = name;
                switch (typeOfMethod)
                {
                    case Method.MethodType.SpecificFinder:
                        filter.Type = "Comparison";
                        break;
                    default:
                        filter.Type = "Wildcard";
                        break;
                }
                filter.Properties = Filter.GetDefaultProperties();
                m.Filters.Add(filter);
                filterName = filter.Name;
            }

            if (clrType == "System.Int32")
            {
                Filter filter = new Filter();
                filter.Name = name;
                filter.Type = "Comparison";
                filter.Properties = Filter.GetDefaultProperties();
                m.Filters.Add(filter);
                filterName = filter.Name;
            }

            return filterName;
        }

        private string AddFilter(Method m, ParameterInfo p, Method.MethodType typeOfMethod)
        {
            // Same type rules for a reflected method parameter, whose name is used unchanged.
            string clrType = p.ParameterType.FullName;
            string filterName = string.Empty;
            string name = p.Name;
           
            if (clrType == "System.String")
            {
                Filter filter = new Filter();
                filter.Name = name;
                switch (typeOfMethod)
                {
                    case Method.MethodType.SpecificFinder:
                        filter.Type = "Comparison";
                        break;
                    default:
                        filter.Type = "Wildcard";
                        break;
                }

                filter.Properties = Filter.GetDefaultProperties();
                m.Filters.Add(filter);
                filterName = filter.Name;
            }

            if (clrType == "System.Int32")
            {
                Filter filter = new Filter();
                filter.Name = name;
                filter.Type = "Comparison";
                filter.Properties = Filter.GetDefaultProperties();
                m.Filters.Add(filter);
                filterName = filter.Name;
            }

            return filterName;
        }

        private string StripProcedureParameterName(string parameterName)
        {
            // Drops one leading '@', so '@CustomerId' gives 'CustomerId'. Names without it are
            // returned as they are.
            if (parameterName.StartsWith("@"))
            {
                parameterName = parameterName.Substring(1);
            }
            return parameterName;
        }

        private void AddReturnColumns(SqlProcedure procedure, Method m, Entity e)
        {
            try
            {
                // Builds a call that passes NULL for every parameter. For a procedure with
                // qualified name Q and two parameters the loop gives 'EXEC Q NULL, NULL'; with no
                // parameters it gives just 'EXEC Q'.
                string sql = "EXEC " + procedure.ToQualifiedName();
                bool comma = false;
                foreach (SqlParameter p in procedure.Parameters)
                {
                    if (comma)
                    {
                        sql += ",";
                    }

                    sql += " NULL";
                    comma = true;
                }

                EntityColumnAdapter ad = new EntityColumnAdapter();
                // The DataColumns of the table the provider returns for that call become the
                // method's return columns, converted by EntityColumnAdapter.
                DataTable schemaTable = procedure.Provider.GetSchemaDataTable(sql);
                foreach (DataColumn c in schemaTable.Columns)
                {
                    m.ReturnColumns.Add(ad.CreateFrom(c));
                }

                // Key and title flags are copied from entity columns with the same OriginalName,
                // compared case-sensitively. Result columns absent from the entity keep the flags
                // the adapter gave them.
                foreach (EntityColumn c in m.ReturnColumns)
                {
                    foreach (EntityColumn source in e.Columns)
                    {
                        if (source.OriginalName == c.OriginalName)
                        {
                            c.IsKey = source.IsKey;
                            c.IsTitle = source.IsTitle;
                        }
                    }
                }
            }
            catch
            {
                // Any exception propagates unchanged, so the calling Create method fails instead
                // of returning a method without return columns.
                throw;
            }

        }

        /// <summary>
        /// Creates the default specific finder method.
        /// </summary>
        /// <param name="e">A <see cref="Entity"/> to create the default finder method for</param>
        /// <returns>The specific finder <see cref="Method"/></returns>
        public Method CreateDefaultSpecificFinderMethod(Entity e, Type type, string methodName)
        {
            ReflectionHelper helper = new ReflectionHelper();

            Method m = new Method();
            // The service type is whatever ReflectionHelper.GetServiceMethod returns for the
            // assembly that contains type.
            Type serviceType = helper.GetServiceMethod(type.Assembly);

            m.TypeOfMethod = Method.MethodType.SpecificFinder;
            m.IsCollection = false;

            foreach (EntityColumn c in e.Columns)
            {
                m.ReturnColumns.Add(c);
            }

            // Only WebService entities produce a method; any other system type returns null.
            switch (e.SystemType)
            {
                case Entity.EntitySystemType.WebService:

                    // Looks for the first service method whose name equals methodName exactly.
                    // Only its first parameter not flagged as a return value is used, giving one
                    // Comparison filter and one input parameter; the method then takes that name
                    // and is returned.
                    foreach (MethodInfo mi in helper.GetServiceMethods(serviceType))
                    {
                        if (mi.Name == methodName)
                        {
                            ParameterInfo[] parameters = mi.GetParameters();
                            foreach (ParameterInfo pi in mi.GetParameters())
                            {
                                if (!pi.IsRetval)
                                {
                                    // Add Filter for Parameter
                                    Filter filter = new Filter();
                                    filter.Properties = Filter.GetDefaultProperties();
                                    filter.Type = "Comparison";
                                    filter.Name = pi.Name;
                                    m.Filters.Add(filter);

                                    Parameter inputParameter = new Parameter();
                                    inputParameter.Name = pi.Name;

                                    // Ties the parameter to the entity's first identifier, so the
                                    // entity needs at least one identifier.
                                    inputParameter.IdentifierName = e.Identifiers[0].OriginalName;

                                    inputParameter.SystemTypeName = pi.ParameterType.FullName;
                                    inputParameter.AssociatedFilter = pi.Name;

                                    m.InputParameters.Add(inputParameter);

                                    m.Name = mi.Name;

                                    return m;
                                }
                            }
                            // If the matching method has no such parameter, or no method matches,
                            // the result is null.
                            break;
                        }
                    }

                    break;
                default:
                    return null;
            }

            return null;
        }


        /// <summary>
        /// Creates the default finder method.
        /// </summary>
        /// <param name="e">A <see cref="Entity"/> to create the default finder method for</param>
        /// <returns>The finder <see cref="Method"/></returns>
        public Method CreateDefaultFinderMethod(Entity e, Type type, string methodName)
        {
            ReflectionHelper helper = new ReflectionHelper();

            Method m = new Method();
            Type serviceType = helper.GetServiceMethod(type.Assembly);

            m.TypeOfMethod = Method.MethodType.Finder;
            m.IsCollection = true;
            // The name comes straight from methodName, and a method is returned for every system
            // type. Entities that are not WebService get return columns only.
            m.Name = methodName;
            
            foreach (EntityColumn c in e.Columns)
            {
                m.ReturnColumns.Add(c);
            }

            switch (e.SystemType)
            {
                case Entity.EntitySystemType.WebService:

                    // There is no break after a match, so every service method with that name,
                    // overloads included, contributes a filter and a parameter for each of its
                    // parameters.
                    foreach (MethodInfo mi in helper.GetServiceMethods(serviceType))
                    {
                        if (mi.Name == methodName)
                        {
                            foreach (ParameterInfo pi in mi.GetParameters())
                            {
                                if (!pi.IsRetval)
                                {
                                    // String parameters get Wildcard filters and Int32 ones
                                    // Comparison filters; other types add none and leave
                                    // AssociatedFilter empty.
                                    string filterName = AddFilter(m, pi, Method.MethodType.Finder);

                                    Parameter inputParameter = new Parameter(pi.Name, pi.ParameterType.FullName);
                                    if (inputParameter != null)
                                    {
                                        inputParameter.AssociatedFilter = filterName;
                                        AssignIdentiferProperty(m, pi.Name, inputParameter);
                                        m.InputParameters.Add(inputParameter);
                                    }
                                }
                            }
                        }
                    }

                    break;
            }

            return m;
        }

        /// <summary>
        /// Creates a default ID Enumerator Method
        /// </summary>
        /// <param name="e">A <see cref="Entity"/> to create the ID Enumerator method for</param>
        /// <param name="type">A type from the service assembly</param>
        /// <param name="methodName">The name of the service method</param>
        /// <returns>The ID Enumerator <see cref="Method"/></returns>
        public Method CreateDefaultIDEnumeratorMethod(Entity e, Type type, string methodName)
        {
            new ReflectionHelper();

            // Only e and methodName shape the result. The return columns are the identifiers, with
            // no filters, parameters or command properties.
            Method m = new Method();

            m.TypeOfMethod = Method.MethodType.IdEnumerator;
            m.IsCollection = true;
            m.Name = methodName;

            foreach (EntityColumn c in e.Identifiers)
            {
                m.ReturnColumns.Add(c);
            }

            return m;
        }

        /// <summary>
        /// Quotes a Column Name/Table Name to remain in quotes
        /// </summary>
        /// <param name="name">The name to quote</param>
        /// <returns>A string containing the quoted name</returns>
        public string QualifyName(string name)
        {
            // Tries three patterns in order, each rebuilding the name as two quoted parts joined
            // by '.', then falls back to quoting names that contain a space. The patterns are not
            // anchored, so a match anywhere is enough and only the captured parts are kept. With
            // quotes '[' ']' the input '[dbo].[Orders]' comes back as '[dbo].[Orders]'; with '"'
            // quotes it becomes '"dbo"."Orders"'.
            Match bracketedParts = Regex.Match(name, @"[[](\w+)[]][.][[](\w+)[]]", RegexOptions.IgnoreCase);

            if (bracketedParts.Success)
            {
                return string.Format("{0}{1}{2}.{0}{3}{2}", StartQuoteChar, bracketedParts.Result("$1"), EndQuoteChar, bracketedParts.Result("$2"));
            }

            // 'dbo.[Order Items]' gives '[dbo].[Order Items]'; the bracketed part may hold any
            // characters, spaces included.
            Match bracketedName = Regex.Match(name, @"(\w+)[.][[](.+)[]]", RegexOptions.IgnoreCase);

            if (bracketedName.Success)
            {
                return string.Format("{0}{1}{2}.{0}{3}{2}", StartQuoteChar, bracketedName.Result("$1"), EndQuoteChar, bracketedName.Result("$2"));
            }

            // 'dbo.Orders' gives '[dbo].[Orders]'. Because '.+' takes everything after the first
            // dot, 'a.b.c' gives '[a].[b.c]'.
            Match dottedName = Regex.Match(name, @"(\w+)[.](.+)", RegexOptions.IgnoreCase);

            if (dottedName.Success)
            {
                return string.Format("{0}{1}{2}.{0}{3}{2}", StartQuoteChar, dottedName.Result("$1"), EndQuoteChar, dottedName.Result("$2"));
            }

            // A one-part name is quoted only if it contains a space, so 'Order No' gives '[Order
            // No]' while 'Id' is returned unchanged.
            if (name.IndexOf(" ") != -1)
            {
                return string.Format("{0}{1}{2}", StartQuoteChar, name, EndQuoteChar);
            }

            return name;
        }

        public string QualifyName(SqlObject theObject)
        {
            // Only the name is ever quoted, and only when it has a space after its first
            // character, since the test is IndexOf > 0. The schema is written as is, so schema
            // 'dbo' with name 'Order Items' gives 'dbo.[Order Items]'.
            if (string.IsNullOrEmpty(theObject.Schema))
            {
                if (theObject.Name.IndexOf(" ") > 0)
                {
                    return string.Format("{0}{1}{2}", StartQuoteChar, theObject.Name, EndQuoteChar);
                }
                return theObject.Name;
            }

            if (theObject.Name.IndexOf(" ") > 0)
            {
                return string.Format("{0}.{1}{2}{3}", theObject.Schema, StartQuoteChar, theObject.Name, EndQuoteChar);
            }
            
            return string.Format("{0}.{1}", theObject.Schema, theObject.Name);
        }

        public string QualifyParameter(string name)
        {
            // A one-character marker such as '?' is returned without the name. A longer marker is
            // a format pattern whose {0} receives the name with spaces as underscores, so '@{0}'
            // with 'Order No' gives '@Order_No'. ParameterMarker must not be null, since its
            // Length is read.
            if (ParameterMarker.Length == 1)
            {
                return ParameterMarker; 
            }

            return string.Format(ParameterMarker, QualifyParameterName(name));
        }

        /// <summary>
        /// Replaces each space with an underscore. It is used both for placeholders and for input
        /// parameter names, so the two agree.
        /// </summary>
        public string QualifyParameterName(string name)
        {
            return name.Replace(" ", "_");
        }
    }
}
