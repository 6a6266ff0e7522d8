using Belverel.Console.Library.Interfaces;

namespace Belverel.Console.Services
{
    /// <summary>
    /// Agent Queue Service for Agent to use remotely.
    /// </summary>
    public partial class AgentQueueService : IQueueService
    {
        /// <summary>
        /// Create a new Agent Queue Service
        /// </summary>
        public AgentQueueService()
        {
        }
    }
}
