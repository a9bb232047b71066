/*
 * Holds one shared Autofac container in a static property that any code can set or read.
 */
using Autofac;

namespace GALVATRA.CompetitionSystem.BLL
{
    public static class DependencyInjection
    {
        public static IContainer Container { get; set; }
    }
}
