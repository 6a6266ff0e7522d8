/*
 * Marker attribute with no data, placed on handler setting properties such as the file copy paths.
 */
using System;

namespace Belverel.DataSync.Run.Handlers
{
    public class HandlerPropertyAttribute : System.Attribute
    {
        public HandlerPropertyAttribute()
        {

        }
    }
}
