// Stand-in for the Jotunn modding library, which no registry serves: only what the plug-in and the
// example call. The host hands console lines to CustomCommands, and RaiseConfigurationSynchronized
// is the host's way to play a server's config sync.
using System;
using System.Collections.Generic;
using Jotunn.Entities;

namespace Jotunn.Entities
{
    public abstract class ConsoleCommand
    {
        public abstract string Name { get; }
        public virtual string Help => "";
        public abstract void Run(string[] args);
    }
}

namespace Jotunn.Managers
{
    public class CommandManager
    {
        public static CommandManager Instance { get; } = new CommandManager();

        private readonly List<ConsoleCommand> _commands = new List<ConsoleCommand>();

        public IReadOnlyList<ConsoleCommand> CustomCommands => _commands;

        public void AddConsoleCommand(ConsoleCommand command) => _commands.Add(command);
    }

    public class ConfigurationSynchronizationEventArgs : EventArgs { }

    public static class SynchronizationManager
    {
        public static event EventHandler<ConfigurationSynchronizationEventArgs> OnConfigurationSynchronized;

        public static void RaiseConfigurationSynchronized() =>
            OnConfigurationSynchronized?.Invoke(null, new ConfigurationSynchronizationEventArgs());
    }
}
