/*
 * Names a policy with its granted-or-denied flag and an optional object code; the two-argument
 * constructor leaves ObjectUpgradeCode null.
 */
using System;

namespace RENLEREN.SecurityCommons
{
    public class UserPolicy
    {
        #region Properties and fields
        public String Name { get; set; }
        public Boolean Policy { get; set; }
        public String ObjectUpgradeCode { get; set; }
        #endregion

        #region Constructors
        public UserPolicy(String name, Boolean policy)
            : this(name, policy, null)
        {
        }

        public UserPolicy(String name, Boolean policy, String objectUpgradeCode)
        {
            this.Name = name;
            this.Policy = policy;
            this.ObjectUpgradeCode = objectUpgradeCode;
        }
        #endregion
    }
}
