using RENLEREN.SecurityCommons;
using System;
using System.Collections.Generic;

namespace RENLEREN.SecurityCommons
{
    /// <summary>
    /// These values equal User and UserGroup in SecurityEntitiesFilter, so a cast between the two
    /// enums maps each to its single flag.
    /// </summary>
    public enum SecurityEntities
    {
        User = 1,
        UserGroup = 2
    }

    /// <summary>
    /// Every member is read-write, so any holder of a profile can change Password, Roles or
    /// Policies in place.
    /// </summary>
    public interface IUserProfile
    {
        Int32 ID { get; set; }
        String ReferenceCode { get; set; }
        String Username { get; set; }
        String Password { get; set; }
        String FullName { get; set; }
        String EmailAddress { get; set; }

        /// <summary>
        /// Indica se o acesso foi concedido.
        /// </summary>
        Boolean IsActive { get; set; }

        /// <summary>
        /// To check Administrator or not, User 'Roles' instead.
        /// </summary>
        [Obsolete("User 'Roles' instead.")]
        Boolean IsAdmin { get; set; }
        String Language { get; set; }
        /// <summary>
        /// To check Integrated UserName (Windows, LDAP, etc) or not
        /// </summary>
        Boolean IsIntegratedUser { get; set; }
        Boolean KeepAliveEnabled { get; set; }
        Int16 DocumentType { get; set; }
        String DocumentNumber { get; set; }

        String[] Roles { get; set; }
        Dictionary<String, Boolean> Policies { get; set; }
        /// <summary>
        /// Policies with Code of Objects
        /// </summary>
        Dictionary<String, Boolean> PoliciesUC { get; set; }

        Dictionary<String, Object> ExtendedProperties { get; set; }
    }
}
