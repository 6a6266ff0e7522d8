/*
 * Callbacks that a ProjectLoader raises while loading a project. They cover start, loading and
 * loaded for each of data sources A and B, map loading, completion, and a sign-in request. Each
 * loaded callback carries the reader, its default schema, and any exception.
 */
namespace Belverel.DataSync.Studio.Interfaces
{
    using System;
    using System.Windows.Forms;

    using Belverel.DataSync.Interfaces;

    interface IProjectLoading
    {
        void DoOuvviSignIn(ProjectLoader loader, string source, Control callback);
        void ProjectLoadStart(ProjectLoader loader);
        void ProjectDatasourceALoading(ProjectLoader loader);
        void ProjectDatasourceBLoading(ProjectLoader loader);
        void ProjectDatasourceALoaded(ProjectLoader loader, IDataSourceReader reader, DataSchema defaultSchema, Exception e);
        void ProjectDatasourceBLoaded(ProjectLoader loader, IDataSourceReader reader, DataSchema defaultSchema, Exception e);
        void ProjectLoadMap(ProjectLoader loader);
        void ProjectLoadComplete(ProjectLoader loader);
    }
}
