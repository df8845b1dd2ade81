/*
 * Marks a handler class as one that waits for another handler type; repeat the attribute to list
 * several dependencies.
 */
using System;

namespace Fennotor.WorkPlan.WebSync
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    class DependsOnAttribute : Attribute
    {
        public Type DependsOnType { get; }

        public DependsOnAttribute(Type type)
        {
            DependsOnType = type;
        }
    }
}
