/*
 * Holds one datasource's writer operations and its two middleware pipelines, one for the schema
 * and one for data. Use adds a step under GetDataSchema or GetDataTable. To run a pipeline, step 0
 * is called with a continuation that runs the next step, so a step that doesn't call it ends the
 * chain early. The result is read from context.SchemaMap or context.Store, not from the steps'
 * return values.
 */
using System;
using System.Collections.Generic;
using Belverel.DataSync;

namespace Belverel.DataSync.Providers.Json
{
    class JsonDatasource
    {
        public string Name { get; set; }

        public string Writer { get; set; }

        public JsonOperation AddItem { get; set; }

        public JsonOperation UpdateItem{ get; set; }

        public JsonOperation DeleteItem{ get; set; }

        public IList<Action<JsonDataContext, Action>> PipelineGetDataSchema { get; set; } = new List<Action<JsonDataContext, Action>>();

        public IList<Action<JsonDataContext, Action>> PipelineGetDataTable { get; set; } = new List<Action<JsonDataContext, Action>>();

        public DataSchema GetDataSchema(JsonDataContext context)
        {
            // Set before the first step so every step can use the datasource name as a parameter.
            context.Parameters["Datasource.Name"] = Name;

            return GetDataSchema(context, 0);
        }

        public DataSchema GetDataSchema(JsonDataContext context, int index)
        {
            if (PipelineGetDataSchema.Count > index)
            {
                PipelineGetDataSchema[index].Invoke(context, () =>
                {
                    // On the last step the continuation does nothing. The nested call's return
                    // value is dropped, and the outer call reads the same context field.
                    if (index < PipelineGetDataSchema.Count - 1)
                    {
                        GetDataSchema(context, index + 1);
                    }
                });
            }

            return context.SchemaMap;
        }

        public DataTableStore GetDataTable(JsonDataContext context)
        {
            context.Parameters["Datasource.Name"] = Name;

            return GetDataTable(context, 0);
        }

        public DataTableStore GetDataTable(JsonDataContext context, int index)
        {
            if (PipelineGetDataTable.Count > index)
            {
                PipelineGetDataTable[index].Invoke(context, () =>
                {
                    if (index < PipelineGetDataTable.Count - 1)
                    {
                        GetDataTable(context, index + 1);
                    }
                });
            }

            return context.Store;
        }

        public Action<JsonDataContext, Action> Use(string name, Action<JsonDataContext, Action> middleware)
        {
            // Names must match exactly, including case. Any other name is not registered but is
            // still returned.
            switch (name)
            {
                case "GetDataSchema":
                    PipelineGetDataSchema.Add(middleware);
                    break;

                case "GetDataTable":
                    PipelineGetDataTable.Add(middleware);
                    break;
            }

            return middleware;
        }
    }
}
