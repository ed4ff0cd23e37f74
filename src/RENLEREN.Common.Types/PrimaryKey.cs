/*
 * Builds a primary key from the DbColumn attributes flagged IsPrimaryKey on an ITableType and
 * keeps each member's value in step with the table type. The member list is built on first access,
 * which also subscribes to the table type's PropertyChanged. Later changes to key columns then
 * refresh the matching member's value. Two keys are equal when their constraint names and member
 * counts match and every member of one has an equal member in the other.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using RENLEREN.Common.Attributes;
using RENLEREN.Common.Exceptions;
using RENLEREN.Common.Types;

namespace RENLEREN.Common.Types
{
    public class PrimaryKey
    {
        public PrimaryKey(ITableType tableType)
        {
            this._tableType = tableType;
        }

        /// <summary>
        /// Nome da CONSTRAINT para a criação da Primary Key no banco de dados
        /// </summary>
        public string ConstraintName { get; set; }

        /// <summary>
        /// Membros da Primary Key
        /// </summary>
        private List<PrimaryKeyMember> _members;
        /// <summary>
        /// Built lazily: the first read captures each primary-key column's name, DbType and current
        /// value.
        /// </summary>
        public List<PrimaryKeyMember> Members
        {
            get
            {
                if (_members == null)
                {
                    _members = new List<PrimaryKeyMember>();
                    foreach (var col in _tableType.GetAttributes().Where(x => x.IsPrimaryKey))
                        _members.Add(new PrimaryKeyMember()
                        {
                            ColumnName = col.ColumnName,
                            DbType = col.DbType,
                            Value = _tableType.GetValue(col.ColumnName)
                        });

                    // Subscribes only once, inside the null check, so that repeated reads of
                    // Members do not add duplicate handlers.
                    _tableType.PropertyChanged += _tableType_PropertyChanged;
                }

                return _members;
            }
        }

        private void _tableType_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Matches the event's property name against ColumnName with a case-sensitive
            // comparison; columns whose names differ only in case are not refreshed.
            PrimaryKeyMember memberChanged = Members.Find(m => m.ColumnName == e.PropertyName);
            if (memberChanged != null)
                memberChanged.Value = _tableType.GetValue(memberChanged.ColumnName);
        }

        private void UpdateMembersValues()
        {
            foreach (PrimaryKeyMember member in Members)
                member.Value = _tableType.GetValue(member.ColumnName);
        }

        /// <summary>
        /// Tipos
        /// </summary>
        private ITableType _tableType;

        /// <summary>
        /// Obtem a quantidade de membros da chave primária
        /// </summary>
        public int MembersCount
        {
            get
            {
                return Members.Count;
            }
        }

        #region Override Methods

        public override bool Equals(object obj)
        {
            bool equals = false;

            if (obj is PrimaryKey)
            {
                PrimaryKey other = (PrimaryKey)obj;
                equals = String.Equals(this.ConstraintName, other.ConstraintName) &&
                    String.Equals(this.ConstraintName, other.ConstraintName) &&
                    this.MembersCount == other.MembersCount;

                if (equals && this.MembersCount > 0)
                {
                    foreach (PrimaryKeyMember member in this.Members)
                    {
                        // Uses PrimaryKeyMember.Equals, which compares name, value and DbType, so
                        // member order does not affect equality.
                        if (!other.Members.Contains(member))
                        {
                            equals = false;
                            break;
                        }
                    }
                }
            }

            return equals;
        }

        /// <summary>
        /// Starts at 13 and, for each member in list order, multiplies by 7 and adds that member's
        /// hash. Because member values change with the table type, the hash can change after
        /// construction.
        /// </summary>
        public override int GetHashCode()
        {
            int hashCode = 13;
            hashCode = (hashCode * 7) + (this.ConstraintName == null ? 0 : ConstraintName.GetHashCode());
            if (MembersCount > 0)
            {
                foreach (PrimaryKeyMember member in Members)
                    hashCode = (hashCode * 7) + (member == null ? 0 : member.GetHashCode());
            }

            return hashCode;
        }

        /// <summary>
        /// Example: members id = 5 and nome = 'x' give "id = 5, nome = 'x'". The trailing ", " is
        /// trimmed, and a key with no members gives "".
        /// </summary>
        public override string ToString()
        {
            String members = "";
            if (this.MembersCount > 0)
            {
                foreach (PrimaryKeyMember member in _members)
                    members += member.ToString() + ", ";

                members = members.Trim(new char[] { ',', ' ' });
            }

            return members;
        }

        #endregion Override Methods
    }
}
