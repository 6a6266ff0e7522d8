using System;
using System.Data.Sql;
using Newtonsoft.Json.Linq;
using Belverel.DataSync.Interfaces;

namespace Belverel.DataSync
{
    /// <summary>
    /// Provides access to the DataSource Objects with Strong Typing access to the properties of the DataSources
    /// </summary>
    /// <typeparam name="A">DataSource CLR Type for DataSource A</typeparam>
    /// <typeparam name="B">DataSource CLR Type for DataSource B</typeparam>
    public class ProjectAutomation<A, B> : ProjectAutomationBase
    {
        /// <summary>
        /// Get the DataSource A as a Strongly Typed object.
        /// </summary>
        public A DataSourceA => (A)(object)_dataSourceA;

        /// <summary>
        /// Get the DataSource B as a Strongly Typed object.
        /// </summary>
        public B DataSourceB => (B)(object)_dataSourceB;

        /// <summary>
        /// Creates an Empty instance of the Project object
        /// </summary>
        public ProjectAutomation()
        {            
        }
    }
}
