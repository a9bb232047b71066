/*
 * Maps an incoming queue message to the command class that handles it. On first access to
 * Instance, the private constructor scans BaseCommand's assembly for concrete subclasses and keeps
 * one instance of each as a template. GetCommand matches the message's command name against those
 * templates and returns a newly created instance of the matching type. The templates themselves
 * are never handed out.
 */
using GALVATRA.ShotAnalyzer.Core.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace GALVATRA.CompetitionSystem.BLL.Commands
{
    public class CommandFactory
    {
        private static CommandFactory mInstance;
        private readonly List<BaseCommand> Commands = new List<BaseCommand>();

        private CommandFactory()
        {
            var myTypes = Assembly.GetAssembly(typeof(BaseCommand)).GetTypes().Where(myType =>
                                                                                         myType.IsClass &&
                                                                                         !myType.IsAbstract &&
                                                                                         myType.IsSubclassOf(
                                                                                             typeof(BaseCommand)));
            foreach (var myType in myTypes)
            {
                // Activator.CreateInstance needs a public parameterless constructor, so a subclass
                // without one makes the factory's construction throw.
                Commands.Add((BaseCommand) Activator.CreateInstance(myType));
            }
        }

        public static CommandFactory Instance => mInstance ?? ( mInstance = new CommandFactory() );

        public BaseCommand GetCommand(BE.Messages.QueueMessage message)
        {
            // Names are compared with ==, which is ordinal and case-sensitive. If two subclasses
            // use the same name, the first one found by the scan wins.
            var command = Commands.FirstOrDefault(n => n.Command.Name == message.Command.Name);
            if (command is null)
            {
                throw new Exception(StringExtension.Invariant("Unsupported command '{0}'.", message.Command.Name));
            }

            return (BaseCommand)Activator.CreateInstance(command.GetType());
        }
    }
}
