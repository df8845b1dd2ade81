/*
 * Runs sync handler types as tasks, ordered by their DependsOn attributes. Resolve walks each
 * type's dependencies depth-first. It keeps started types in resolved, which maps each type to its
 * task, and the current chain in unresolved, so a loop is reported. Each type gets one task that
 * awaits its dependencies' tasks and then runs the handler's Sync inside a status-tracker scope.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

namespace Fennotor.WorkPlan.WebSync
{
    class SyncHandlerAsyncRunner
    {
        private readonly Func<Type, ISyncHandler> handlerFactory;
        readonly ISyncStatusTracker syncStatusTracker;

        public SyncHandlerAsyncRunner(Func<Type, ISyncHandler> handlerFactory, ISyncStatusTracker syncStatusTracker)
        {
            this.handlerFactory = handlerFactory;
            this.syncStatusTracker = syncStatusTracker;
        }

        /// <summary>
        /// Returns the single task for a handler type, creating its dependencies' tasks first.
        /// Example: A depends on B and B on C. Resolving A starts C's task, then B's task awaiting
        /// C, then A's task awaiting B.
        /// </summary>
        private Task Resolve(Type handler, Dictionary<Type, Task> resolved, List<Type> unresolved)
        {
            if (resolved.ContainsKey(handler))
            {
                return resolved[handler];
            }

            unresolved.Add(handler);

            var dependsOn = handler.GetCustomAttributes()
                .OfType<DependsOnAttribute>()
                .Select(a => a.DependsOnType).ToList();

            List<Task> dependencyTasks = new List<Task>();
            foreach (var dependency in dependsOn)
            {
                if (resolved.ContainsKey(dependency))
                {
                    dependencyTasks.Add(resolved[dependency]);
                    continue;
                }

                // A type still in unresolved is an ancestor in the current walk, as in A→B→A.
                if (unresolved.Contains(dependency))
                {
                    throw new Exception("Circular dependency detected on " + dependency.Name + "!");
                }

                var handlerTask = Resolve(dependency, resolved, unresolved);
                dependencyTasks.Add(handlerTask);
            }

            // Handlers are made one at a time; each one's Sync runs on the thread pool, in parallel with the others.
            var syncHandler = handlerFactory(handler);

            // If a dependency's task faults, WhenAll throws, this handler's Sync never runs, and
            // the fault passes to this task.
            async Task ResolvedTask()
            {
                await Task.WhenAll(dependencyTasks.ToArray());
                using (var syncHandlerTracker = syncStatusTracker.StartHandler(handler.Name))
                {
                    syncHandler.Sync(syncHandlerTracker);
                }
            }

            // Task.Run unwraps the async function, so the stored task completes when Sync
            // finishes, not when it starts.
            var task = Task.Run(() => ResolvedTask());
            // A later type that depends on this one reuses the same task instead of running the
            // handler twice.
            resolved.Add(handler, task);
            unresolved.Remove(handler);
            return task;
        }

        /// <summary>
        /// Resolve handler dependencies and run handlers in parallel, each one starting once the handlers it depends on have finished.
        /// </summary>
        public async Task RunHandlers(IEnumerable<Type> handlers)
        {
            var resolved = new Dictionary<Type, Task>();
            var unresolved = new List<Type>();
            var allHandlers = new List<Task>();
            foreach (var handler in handlers)
            {
                // Skips types that were already started as dependencies of earlier entries.
                if (resolved.ContainsKey(handler))
                {
                    continue;
                }

                var handlerTask = Resolve(handler, resolved, unresolved);
                allHandlers.Add(handlerTask);
            }

            try
            {
                await Task.WhenAll(allHandlers);
            }
            catch (AggregateException ex)
            {
                throw ex.Flatten();
            }
        }
    }
}
