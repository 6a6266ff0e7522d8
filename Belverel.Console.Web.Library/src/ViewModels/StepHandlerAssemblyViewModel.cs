/*
 * Wraps a StepHandlerAssembly entity and reads and writes ID, Name, FileName and Load straight
 * through to it. ToStepHandlerAssembly returns that same wrapped instance, so any change made
 * through the view model is already on the entity. NewUser creates the wrapper around a fresh,
 * empty entity.
 */
using Belverel.Console.Library.Entities;
using System;

namespace Belverel.Console.Web.Library.ViewModels
{
    [Serializable]
    public class StepHandlerAssemblyViewModel
    {
        private readonly StepHandlerAssembly _StepHandlerAssembly;

        public int ID
        {
            get { return _StepHandlerAssembly.ID; }
            set { _StepHandlerAssembly.ID = value; }
        }

        public string Name
        {
            get { return _StepHandlerAssembly.Name; }
            set { _StepHandlerAssembly.Name = value; }
        }

        public string FileName
        {
            get { return _StepHandlerAssembly.FileName; }
            set { _StepHandlerAssembly.FileName = value; }
        }

        public bool Load
        {
            get { return _StepHandlerAssembly.Load; }
            set { _StepHandlerAssembly.Load = value; }
        }

        public StepHandlerAssembly ToStepHandlerAssembly()
        {
            return _StepHandlerAssembly;
        }

        public static StepHandlerAssemblyViewModel NewUser()
        {
            return new StepHandlerAssemblyViewModel(new StepHandlerAssembly());
        }

        /// <summary>
        /// This is the only constructor, so default MVC model binding cannot create the type. The
        /// argument must not be null, because every property dereferences it.
        /// </summary>
        public StepHandlerAssemblyViewModel(StepHandlerAssembly stepHandlerAssembly)
        {
            _StepHandlerAssembly = stepHandlerAssembly;
        }
    }
}
