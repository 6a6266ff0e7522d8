/*
 * Builds a DataTableStore from a synchronisation project's side-A (source) data by running the
 * engine's transform. If the project has no schema map, or an empty one, it first derives one with
 * TransformSchema from the source's default map and writes it back to project.Map, so the project
 * is changed for later calls. The map is then attached to the source reader, and Transform runs
 * for SideA using the project's properties, calculated columns, lookups, transform code and value
 * store.
 */
using Belverel.DataSync.Engine;

namespace Belverel.DataSync.Synchronisation
{
    public class SynchronisationProjectDataTableStore
    {
        /// <summary>
        /// Always loads side A; no other side is offered here.
        /// </summary>
        public static DataTableStore LoadFrom(SynchronisationProject project)
        {
            return LoadFromProjectSideA(project);
        }

        private static DataTableStore LoadFromProjectSideA(SynchronisationProject project)
        {
            // Stays null when the project already has a non-empty map, so Transform then gets a
            // null SourceSchema.
            DataSchema sourceSchema = null;

            // One trace writer is shared by schema derivation and the transform.
            var trace = new ProjectTraceWriter();

            // Checking Count as well means an existing but empty map is regenerated like a missing
            // one.
            if (project.Map == null || project.Map.Map.Count == 0)
            {
                sourceSchema = project.SourceData.GetDefaultMap();
                var opts = new Engine.DataTransform.TransformSchemaOptions
                {
                    Properties = project.Properties,
                    SourceSchema = sourceSchema,
                    CalculatedColumns = project.CalculatedColumns,
                    Lookups = project.Lookups,
                    ReaderA = project.SourceData,
                    ReaderB = project.DestData,
                    TransformCode = project.SourceTransform,
                    Trace = trace
                };

                project.Map = Engine.DataTransform.TransformSchema(opts);
            }

            // The source reader must hold the map before Transform reads from it.
            project.SourceData.SchemaMap = project.Map;

            var projectOptions = new Engine.DataTransform.TransformOptions
            {
                Properties = project.Properties,
                SourceSchema = sourceSchema, 
                TargetSchema = project.Map,
                CalculatedColumns = project.CalculatedColumns,
                Lookups = project.Lookups,
                ReaderA = project.SourceData,
                ReaderB = project.DestData,
                TransformCode = project.SourceTransform,
                Trace = trace,
                RowCountUpdate = null,
                ContinueLoad = null,
                Runtime = true,
                ValueStoreService = project.ValueStoreService
            };

            return Engine.DataTransform.Transform(projectOptions, DataSchemaSide.SideA);
        }
    }
}
