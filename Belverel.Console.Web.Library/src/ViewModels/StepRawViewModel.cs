/*
 * Exposes a ProjectStep's ID, Name, ConfigurationData and Content1 for raw editing, writing
 * straight through to the wrapped step. AutomationSource and TransformSource live only on the view
 * model and never reach the entity. AllowHtml lets markup pass MVC request validation on the
 * source and configuration fields.
 */
using Belverel.Console.Library.Entities;
using System.Web.Mvc;

namespace Belverel.Console.Web.Library.ViewModels
{
    public class StepRawViewModel
    {
        private readonly ProjectStep _Step;

        public int ID
        {
            get { return _Step.ID; }
            set { _Step.ID = value; }
        }

        public string Name
        {
            get { return _Step.Name; }
            set { _Step.Name = value; }
        }

        [AllowHtml]
        public string ConfigurationData
        {
            get { return _Step.ConfigurationData; }
            set { _Step.ConfigurationData = value; }
        }

        [AllowHtml]
        public string AutomationSource { get; set; }

        [AllowHtml]
        public string TransformSource { get; set; }

        public string Content1
        {
            get { return _Step.Content1; }
            set { _Step.Content1 = value; }
        }

        public StepRawViewModel()
        {
            _Step = new ProjectStep();
        }

        public StepRawViewModel(ProjectStep step)
        {
            // A null step falls back to an empty ProjectStep, so _Step is never null in either
            // constructor.
            _Step = step ?? new ProjectStep();
        }
    }
}
