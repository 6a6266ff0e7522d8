/*
 * Creates step handlers by reflection from a type name or Type. An unresolved name or a type that
 * is not an IStepHandler gives null.
 */
using System;
using System.Globalization;
using System.Reflection;
using Belverel.DataSync.Run.Interfaces;

namespace Belverel.DataSync.Run.Factories
{
    class StepFactory
    {
        public static IStepHandler GetHander(string type)
        {
            return GetHander(Type.GetType(type));
        }

        public static IStepHandler GetHander(Type handlerType)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.CreateInstance | BindingFlags.NonPublic;

            return handlerType?.InvokeMember(handlerType.Name, flags, null, null, null, CultureInfo.CurrentCulture) as IStepHandler;
        }
    }
}
