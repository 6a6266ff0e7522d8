/*
 * Declares a delegate that takes the sender and returns a SqlServer object.
 */
using Belverel.SQLTools.Common;

namespace Belverel.SQLTools.QueryDesigner
{
    public delegate SqlServer ServerEventHandler(object sender);
}
