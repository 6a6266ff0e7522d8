/*
 * Lets the details form read the agent's state and title, start, stop or exit it, and replace its
 * connection settings.
 */
using System;

namespace Belverel.Console.Service
{
    internal interface IConsoleServiceControl
    {
        int BroadcastMessageID { get; }

        string Title { get; }

        bool IsConfigured { get; }

        bool Running { get; }

        void Start();

        void Stop();

        void Exit();

        void SetInstance(string ouvviServiceUrl, string agentName, string dependencyName, string clientId, string clientSecret);
    }
}
