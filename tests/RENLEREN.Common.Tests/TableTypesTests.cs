/*
 * Tests the entity base BaseTypes through two small entities whose properties carry DbColumn
 * attributes. The tests cover reads and writes by column name, change tracking, the PendingChange
 * hook, function values, defaults, validation and PrimaryKey. Cliente routes its setters through
 * the base-class hooks, while Conta uses a plain auto-property, so SetValue must also reach
 * properties that raise no events.
 */
using System;
using System.Data;
using System.Linq;
using RENLEREN.Common.Attributes;
using RENLEREN.Common.Types;
using Xunit;

namespace RENLEREN.Common.Tests
{
    public class TableTypesTests
    {
        public class Cliente : BaseTypes
        {
            private int _id;
            private string _nome;

            /// <summary>
            /// The only column marked as primary key, so PrimaryKey is built from this column
            /// alone.
            /// </summary>
            [DbColumn(ColumnName = "id", IsPrimaryKey = true, DbType = DbType.Int32)]
            public int Id { get { return _id; } set { Set("Id", ref _id, value); } }

            /// <summary>
            /// Required, at most 5 characters, with "novo" as the default value returned by
            /// GetDefaultValue.
            /// </summary>
            [DbColumn(ColumnName = "nome", IsRequired = true, MaxLength = 5, DbType = DbType.String, DefaultValue = "novo")]
            public string Nome { get { return _nome; } set { Set("Nome", ref _nome, value); } }

            /// <summary>
            /// The pending-change hook is asked first. If it refuses, the method returns with no
            /// field change and no events, so PropertyHasChanged stays false.
            /// </summary>
            private void Set<T>(string name, ref T field, T value)
            {
                object newValue = value;
                if (!OnAcceptPendingChange(name, field, ref newValue))
                    return;
                OnPropertyChanging(name, field, newValue);
                // The value is cast after the hook, because a PendingChange handler may have
                // replaced it through the ref argument. A replacement of another type would throw
                // InvalidCastException here.
                field = (T)newValue;
                OnPropertyChanged(name);
            }
        }

        /// <summary>
        /// A plain auto-property: it goes through no change hooks.
        /// </summary>
        public class Conta : BaseTypes
        {
            [DbColumn(ColumnName = "limite", DbType = DbType.Decimal)]
            public decimal? Limite { get; set; }
        }

        [Fact]
        public void SetValue_NullFromTheDatabaseIntoANullableProperty()
        {
            var conta = new Conta { Limite = 5m };
            // DBNull.Value from the database is stored as null in the nullable property.
            conta.SetValue("limite", DBNull.Value);

            Assert.Null(conta.Limite);
        }

        [Fact]
        public void ChangeTracking_AndPendingChangeRules()
        {
            var cliente = new Cliente();
            // The handler cancels the value "x" and rewrites "ana" to "ANA" through NewValue.
            cliente.PendingChange += (s, e) =>
            {
                if ((string)e.NewValue == "x") e.CancelPendingChange = true;
                if ((string)e.NewValue == "ana") e.NewValue = "ANA";
            };

            cliente.Nome = "x";
            Assert.Null(cliente.Nome);
            // The cancelled change is not recorded as a change.
            Assert.False(cliente.PropertyHasChanged("Nome"));

            cliente.Nome = "ana";
            Assert.Equal("ANA", cliente.Nome);
            // Property names are matched ignoring case: "NOME" here and "nome" below find Nome.
            Assert.True(cliente.PropertyHasChanged("NOME"));

            cliente.ClearChangedFields();
            Assert.False(cliente.PropertyHasChanged("nome"));
        }

        [Fact]
        public void ValuesByColumn_FunctionValues_AndDefaults()
        {
            var cliente = new Cliente();
            // A long 10 is converted to fit the int property Id.
            cliente.SetValue("id", 10L);
            cliente.SetValue("nome", "bia");

            Assert.Equal(10, cliente.Id);
            Assert.Equal("bia", cliente.GetValue("NOME"));
            // Column names are the ColumnName values, in declaration order.
            Assert.Equal(new[] { "id", "nome" }, cliente.GetColumnNames().ToArray());
            Assert.Equal("novo", cliente.GetDefaultValue("nome"));
            // ToString joins the values in column order with the separator, so Id 10 and Nome
            // "bia" give "10;bia".
            Assert.Equal("10;bia", cliente.ToString(";"));

            // Set by property name and read back by column name: the function value is turned into
            // its SQL text.
            cliente.SetFunctionValue("Nome", DataBase.FunctionValues.CurrentDate);
            Assert.Equal("CURRENT_DATE", cliente.ConvertFunctionValue("nome"));
            Assert.Equal(DataBase.FunctionValues.CurrentDate, cliente.GetColumns().Single(c => c.Name == "Nome").FunctionValue);
            cliente.ClearFunctionValues();
            Assert.False(cliente.HasFunctionValue("nome"));
        }

        [Fact]
        public void DeepEquals_Fill_AndValidate()
        {
            var a = new Cliente { Id = 1, Nome = "ana" };
            var b = new Cliente();
            Assert.False(a.DeepEquals(b));

            // Fill copies the values of a into b, after which DeepEquals holds.
            b.Fill(a);
            Assert.Equal(1, b.Id);
            Assert.Equal("ana", b.Nome);
            Assert.True(a.DeepEquals(b));
            Assert.True(a.Changed());

            a.Validate();
            // "grande" has 6 characters, one over MaxLength 5, so validating that column throws.
            a.Nome = "grande";
            var tooLong = Assert.Throws<Exception>(() => a.Validate("nome"));
            Assert.Contains("limite máximo de caracteres", tooLong.Message);
            // An empty string counts as a missing value for the required column.
            a.Nome = "";
            Assert.Contains("obrigatório", Assert.Throws<Exception>(() => a.Validate()).Message);
        }

        [Fact]
        public void PrimaryKey_ListsItsMembersAsText()
        {
            var cliente = new Cliente { Id = 42, Nome = "ana" };
            var key = new PrimaryKey(cliente);

            Assert.Equal("id", key.Members.Single().ColumnName);
            Assert.Equal("id = 42", key.ToString());
            // Only Id is part of the key, so a Cliente without Nome gives an equal key.
            var other = new PrimaryKey(new Cliente { Id = 42 });
            Assert.Single(other.Members);
            Assert.Equal(other, key);
        }

        [Fact]
        public void PrimaryKey_ComparesAndPrintsBeforeItsMembersAreRead()
        {
            // ToString and equality work on a new key even though Members was never read first.
            Assert.Equal("id = 1", new PrimaryKey(new Cliente { Id = 1 }).ToString());
            Assert.NotEqual(new PrimaryKey(new Cliente { Id = 1 }), new PrimaryKey(new Cliente { Id = 2 }));
        }
    }
}
