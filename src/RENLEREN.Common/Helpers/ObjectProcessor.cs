/*
 * Walks an object graph depth first and calls the action once for each distinct object reached,
 * skipping nulls and types that IsSimpleType accepts. For an enumerable, only its items are
 * followed, not its properties; for any other object, every public, readable, non-indexed instance
 * property is read and followed. The visited set compares by reference, so cycles end and separate
 * objects that override Equals are still each processed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace RENLEREN.Common.Helpers
{
    /// <summary>
    /// Percorre um objeto e, em cascata, os objetos das suas propriedades públicas e os itens das suas coleções,
    /// executando a ação em cada objeto encontrado (uma vez cada).
    /// </summary>
    public class ObjectProcessor
    {
        private readonly Action<object> _action;

        public ObjectProcessor(Action<object> action)
        {
            _action = action;
        }

        public void Process(object target)
        {
            Process(target, new HashSet<object>(ReferenceEqualityComparer.Instance));
        }

        private void Process(object target, HashSet<object> visited)
        {
            // visited.Add returns false for an object already seen, which stops revisiting it and
            // breaks cycles.
            if (target == null || target.GetType().IsSimpleType() || !visited.Add(target))
                return;

            _action(target);

            // Returning after the items means an enumerable's own properties, such as Count, are
            // never read.
            if (target is IEnumerable)
            {
                foreach (object item in (IEnumerable)target)
                    Process(item, visited);
                return;
            }

            foreach (PropertyInfo property in target.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public))
            {
                if (property.CanRead && property.GetIndexParameters().Length == 0)
                    Process(property.GetValue(target, null), visited);
            }
        }

        /// <summary>
        /// Uses reference identity and the runtime hash, ignoring any Equals or GetHashCode
        /// overrides on the visited objects.
        /// </summary>
        private class ReferenceEqualityComparer : IEqualityComparer<object>
        {
            public static readonly ReferenceEqualityComparer Instance = new ReferenceEqualityComparer();

            public new bool Equals(object x, object y)
            {
                return ReferenceEquals(x, y);
            }

            public int GetHashCode(object obj)
            {
                return System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(obj);
            }
        }
    }
}
