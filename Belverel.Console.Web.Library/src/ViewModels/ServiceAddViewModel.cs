/*
 * Holds the form input for adding an agent service; the data annotations supply labels and
 * validation, making AgentName required and capping both it and DependencyName at 50 characters.
 */
using System.ComponentModel.DataAnnotations;
using Belverel.Console.Library;
using System.Web.Mvc;

namespace Belverel.Console.Web.Library.ViewModels {
    
    public class ServiceAddViewModel {
        /// <summary>
        /// Options for the service-type dropdown; the chosen value arrives in Type.
        /// </summary>
        public SelectList ServiceType { get; set; }
        public int ID { get; set; }
        
        [Display(Name = "Agent Name", Description = "The Agent name typically the machine name. (shortcut .=Local Service MachineName)")]
        [Required]
        [StringLength(50)]
        public string AgentName { get; set; }

        [Display(Name = "Service Type", Description = "The Type of service agent to add (Agent Service runs Steps and Triggers.)")]
        public string Type { get; set; }
        
        [Display(Name = "Dependency Name", Description = "Give this Agent Service a Dependency Name so only Steps with the same Dependency name run via this Agent.")]
        [StringLength(50)]
        public string DependencyName { get; set; }
    }
}
