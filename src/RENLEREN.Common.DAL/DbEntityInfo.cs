/*
 * Pairs each public instance property of an entity type with the DbColumn attribute on it, and
 * keeps that list in a static per-type cache so reflection over a type runs only on its first
 * request. DbEntityInfoProvider.Get builds the list through GetOrAdd; properties without the
 * attribute are left out.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using RENLEREN.Common.Attributes;
using RENLEREN.Common.Exceptions;

namespace RENLEREN.Common.DAL
{

    /// <summary>
    /// Armazena informações sobre as propriedades de uma classe de entidade do banco de dados.
    /// Utilizado pelos métodos ConvertEntityObjetcToCommand() e ConvertReaderToEntityObjects()
    /// para otimizar o uso de reflection.
    /// </summary>
    internal class DbEntityInfo
    {
        public PropertyInfo PropertyInfo { get; private set; }

        public DbColumn DbColumn { get; private set; }

        public DbEntityInfo(PropertyInfo propertyInfo, DbColumn dbColumn)
        {
            this.PropertyInfo = propertyInfo;
            this.DbColumn = dbColumn;
        }
    }

    internal class DbEntityInfoProvider
    {
        /// <summary>
        /// Static, so all provider instances share it; under concurrent first calls the factory may
        /// run more than once, but only one list is stored per type.
        /// </summary>
        private static readonly ConcurrentDictionary<Type, List<DbEntityInfo>> cache =
            new ConcurrentDictionary<Type, List<DbEntityInfo>>();

        public List<DbEntityInfo> Get(Type type)
        {
            return cache.GetOrAdd(type,
                t =>
                {
                    var tmp = new List<DbEntityInfo>();
                    var props = t.GetProperties(BindingFlags.Instance | BindingFlags.Public).ToArray();
                    foreach (var propertyInfo in props)
                    {
                        // Only the first DbColumn on a property is used.
                        var attr = propertyInfo.GetCustomAttributes(typeof(DbColumn), false).OfType<DbColumn>().FirstOrDefault();
                        // A type with no marked properties still gets an empty list cached.
                        if (attr != null) tmp.Add(new DbEntityInfo(propertyInfo, attr));
                    }
                    return tmp;
                }
            );
        }
    }
}
