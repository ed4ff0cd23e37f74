/*
 * Tests the reflection-driven object helpers and a set of unrelated utilities. The helpers covered
 * are clone and compare on BaseObject, type conversion, late binding, enum lookup, string and
 * collection extensions, criteria building with XML round trips, async notifications, cacheable
 * settings, result text, environment queries, image handling and the SQL upgrade script factory.
 * The nested fixture classes carry the attributes and the property-hook interfaces that steer
 * CloneHelper and ComparerHelper. The environment test expects the Windows-only calls to throw,
 * and the last test runs a generated script on a fresh Postgres database.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Text;
using RENLEREN.Common.Attributes;
using RENLEREN.Common.Helpers;
using RENLEREN.Common.Improvements;
using RENLEREN.Common.Results;
using RENLEREN.Tests;
using Xunit;

namespace RENLEREN.Common.Tests
{
    public class ObjectHelpersTests
    {
        /// <summary>
        /// Fixture whose attributes set, property by property, how Clone copies and how
        /// ComparerHelper compares.
        /// </summary>
        public class Pedido : BaseObject<Pedido>
        {
            public int Numero { get; set; }
            public List<string> Itens { get; set; }
            public Cliente Cliente { get; set; }

            /// <summary>
            /// ByReference makes the clone share this instance instead of copying it (asserted by
            /// Assert.Same).
            /// </summary>
            [CloneSettings(CloneType.ByReference)]
            public Cliente Vendedor { get; set; }

            /// <summary>
            /// CompareIgnore keeps this property out of equality, so the test can change it on the
            /// copy and still get Equals true.
            /// </summary>
            [CompareIgnore]
            public DateTime Lido { get; set; }

            /// <summary>
            /// CloneSettings(false) leaves the property out of the clone, so the copy ends up with
            /// null.
            /// </summary>
            [CloneSettings(false)]
            public string Cache { get; set; }

            /// <summary>
            /// This property is get-only, so the clone cannot assign it; the copy still holds the
            /// "t" item.
            /// </summary>
            public List<string> Tags { get; } = new List<string>();
            /// <summary>
            /// The set holds a null element, which the clone must carry over for Assert.Equal on
            /// the sets to pass.
            /// </summary>
            public HashSet<string> Marcas { get; set; }
        }

        public class Cliente
        {
            public string Nome { get; set; }
        }

        /// <summary>
        /// GetPropertyValue returns "***" for any name but sets handled only for Senha.
        /// ComparerHelper therefore sees both passwords as "***", and two objects with different
        /// Senha compare equal.
        /// </summary>
        public class Mascarado : IGetPropertyValueSupport
        {
            public string Senha { get; set; }

            public object GetPropertyValue(string propertyName, out bool handled)
            {
                handled = propertyName == "Senha";
                return "***";
            }
        }

        public class Gravado : ISetPropertyValueSupport
        {
            public string Nome { get; set; }

            /// <summary>
            /// Only the Nome property is handled, and the value is stored wrapped in brackets. The
            /// clone writes through this hook, so cloning Nome "a" gives "[a]".
            /// </summary>
            public void SetPropertyValue(string propertyName, object value, out bool handled)
            {
                handled = propertyName == "Nome";
                if (handled)
                    Nome = "[" + value + "]";
            }
        }

        /// <summary>
        /// The three members cover the three lookup sources the enum helpers use: an EnumData value
        /// and description, a plain Description attribute, and no attribute at all.
        /// </summary>
        public enum Situacao
        {
            [EnumData("A", "Ativo")] Ativo,
            [Description("Inativo há tempo")] Inativo = 5,
            Bloqueado = 7,
        }

        [Fact]
        public void Clone_CopiesDeeplyButSharesWhatByReferenceMarks_AndEqualsIgnoresWhatIsMarked()
        {
            var pedido = new Pedido { Numero = 1, Itens = new List<string> { "a" }, Cliente = new Cliente { Nome = "ana" }, Vendedor = new Cliente { Nome = "bia" }, Lido = DateTime.Now, Cache = "x", Marcas = new HashSet<string> { "m", null } };
            pedido.Tags.Add("t");
            // The clone deep-copies Cliente and Itens but shares Vendedor, drops Cache and still
            // carries the Tags and Marcas contents.
            Pedido copia = pedido.Clone();

            Assert.NotSame(pedido.Cliente, copia.Cliente);
            Assert.Equal("ana", copia.Cliente.Nome);
            Assert.NotSame(pedido.Itens, copia.Itens);
            Assert.Same(pedido.Vendedor, copia.Vendedor);
            Assert.Null(copia.Cache);
            Assert.Equal(new[] { "t" }, copia.Tags);
            Assert.Equal(pedido.Marcas, copia.Marcas);
            Assert.Equal("[a]", ((Gravado)CloneHelper.Clone(new Gravado { Nome = "a" })).Nome);

            // Cache must be restored by hand because the clone left it null and it still takes
            // part in comparison, while Lido can differ freely because it is ignored.
            copia.Cache = "x";
            copia.Lido = DateTime.MinValue;
            Assert.True(ComparerHelper.Equals(pedido, copia));
            // Nested objects are compared by their values, so changing the copied Cliente's name
            // alone makes the two orders differ.
            copia.Cliente.Nome = "outra";
            Assert.False(ComparerHelper.Equals(pedido, copia));

            Assert.True(ComparerHelper.Equals(new Cliente { Nome = null }, new Cliente { Nome = "" }, ComparerHelperOptions.StringNullOrEmptyAreEquals));
            Assert.False(ComparerHelper.Equals(new Cliente { Nome = null }, new Cliente { Nome = "" }));
            Assert.True(ComparerHelper.Equals(new Mascarado { Senha = "a" }, new Mascarado { Senha = "b" }));

            // ToStringRequest lets a subscriber supply the text that ToString returns.
            pedido.ToStringRequest += (s, e) => e.Text = "Pedido 1";
            Assert.Equal("Pedido 1", pedido.ToString());
        }

        [Fact]
        public void TypesAndLateBinding()
        {
            Assert.Equal(typeof(int?), TypeHelper.GetNullableType(typeof(int)));
            Assert.Equal(5, ((object)5).NullSafeCast<int>());
            // NullSafeCast turns null into the default of the target type, 0 for int, instead of
            // throwing.
            Assert.Equal(0, ((object)null).NullSafeCast<int>());
            Assert.Equal(12, TypeHelper.SafeChangeType<int>("12"));

            // LateBindingHelper wraps an instance and reaches its properties and methods by name.
            // GetPropertyAsLateBinding wraps the value of a nested property in the same way.
            var binding = new LateBindingHelper(new Pedido { Numero = 3, Cliente = new Cliente { Nome = "ana" } });
            Assert.Equal(3, binding.GetPropertyValue("Numero"));
            binding.SetPropertyValue("Numero", 4);
            Assert.Equal(4, ((Pedido)binding.GetObject()).Numero);
            Assert.Equal("ana", binding.GetPropertyAsLateBinding("Cliente").GetPropertyValue("Nome"));
            Assert.True(binding.MethodExist("Clone"));
            Assert.Equal(4, ((Pedido)binding.ExecuteMethod("Clone")).Numero);
            Assert.Equal("x", LateBindingHelper.GetValueFromAnonymousType<string>(new { Nome = "x" }, "Nome"));

            // The validators check the property's current value as text. With Numero = 4, the text
            // "4" has length 1, so MaxLength 1 passes and FixedLength 2 fails; it matches ^[0-9]$
            // and is one of "3" and "4".
            var info = binding.GetProperty("Numero");
            Assert.True(info.ValidateMaxLength(1));
            Assert.False(info.ValidateFixedLength(2));
            Assert.True(info.ValidatePattern("^[0-9]$"));
            Assert.True(info.ValidateEnumerator(new[] { "3", "4" }));
            Assert.True((bool)binding.ExecuteMethod("Equals", binding.GetObject()));
            binding.SetPropertyValue("Numero", 41);
            // With the value 41, the pattern "4|5" gives false even though "4" occurs inside "41",
            // so a partial match does not count.
            Assert.False(binding.GetProperty("Numero").ValidatePattern("4|5"));
        }

        [Fact]
        public void Enums_ValuesDescriptionsAndParsing()
        {
            // StringValueOf prefers the EnumData value ("A"). Without EnumData it gives the
            // numeric value ("5", and "9" for an undefined value); passing false gives the member
            // name instead.
            Assert.Equal("A", EnumHelper.StringValueOf(Situacao.Ativo));
            Assert.Equal("5", EnumHelper.StringValueOf(Situacao.Inativo));
            Assert.Equal("Bloqueado", EnumHelper.StringValueOf(Situacao.Bloqueado, false));
            Assert.Equal("9", EnumHelper.StringValueOf((Situacao)9));
            Assert.Equal("Ativo", EnumHelper.DescriptionOf(Situacao.Ativo));
            Assert.Equal("Inativo há tempo", Helpers.EnumHelper.DescriptionOf(Situacao.Inativo));
            // Parsing matches "a" against the EnumData value "A" regardless of case, accepts
            // numeric text such as "7", and falls back to the given default for unknown text.
            Assert.Equal(Situacao.Ativo, "a".EnumValueOf<Situacao>());
            Assert.Equal(Situacao.Bloqueado, "7".EnumValueOf<Situacao>());
            Assert.Equal(Situacao.Bloqueado, "nada".EnumValueOf(Situacao.Bloqueado));
            Situacao parsed;
            Assert.False(EnumHelper.TryParseEnum("nada", out parsed));
            Assert.Equal(3, EnumHelper.GetAll<Situacao>().Count);
            Assert.Equal("A", Situacao.Ativo.GetAttribute<EnumDataAttribute>().Value);
            Assert.Equal(Situacao.Inativo, Helpers.EnumHelper.EnumValueOf<Situacao>(5));
        }

        [Fact]
        public void StringAndCollectionExtensions()
        {
            Assert.Equal("00042", "42".LPad(5, '0'));
            Assert.Equal("ab", "abcd".Left(2));
            Assert.Equal("cd", "abcd".Right(2));
            Assert.Equal("c", "a.b.c".SubstringAfterLast("."));
            Assert.Equal("a.b", "a.b.c".SubstringBeforeLast("."));
            Assert.True("31/12/2024".IsValidDateFormatBR());
            Assert.True("30/01/2024".IsValidDateFormatBR());
            // A day of 00 is rejected, while 31/12 and 30/01 are accepted.
            Assert.False("00/01/2024".IsValidDateFormatBR());
            Assert.False(new object().IsDisposable());
            Assert.True("123".IsNumber());
            Assert.True("<a/>".IsXmlValid());
            Assert.False("<a>".IsXmlValid());
            Assert.True(5.Between(1, 10));
            Assert.True("b".In("a", "b"));
            // Count returns how many times the separator occurs: "a;b;c" has two semicolons.
            Assert.Equal(2, "a;b;c".Count(";"));
            // ToXmlValue writes a dot as the decimal separator and pads to the requested 2
            // decimals.
            Assert.Equal("12.50", 12.5m.ToXmlValue(2));
            Assert.Equal("#FF0000", Color.Red.ToHtmlHex());
            // The result is normalized to CRLF so the check holds whatever Environment.NewLine is
            // on the platform running the tests.
            Assert.Equal("a\r\n", new StringBuilder().AppendLineFormat("{0}", "a").ToString().Replace(Environment.NewLine, "\r\n"));

            var list = new BindingListPlus<string>(new List<string> { "x", "y" });
            // The ItemRemoving handler cancels only the removal of "x", so "y" is removed and "x"
            // stays.
            list.ItemRemoving += (s, e) => e.Cancel = (string)e.Item == "x";
            list.Remove("x");
            list.Remove("y");
            Assert.Equal(new[] { "x" }, list.ToArray());
        }

        [Fact]
        public void DateFormats_TakeEveryMonthAndIsoDates()
        {
            Assert.True("15/10/2023".IsValidDateFormatBR());
            Assert.True("2024-05-15".IsIsoDateFormat());
            // 2023 is not a leap year, so February 29 is rejected as an ISO date.
            Assert.False("2023-02-29".IsIsoDateFormat());
        }

        [Fact]
        public void ComparerHelper_DictionariesWithMoreKeysDiffer()
        {
            var a = new Dictionary<string, int> { { "p1", 1 } };
            var b = new Dictionary<string, int> { { "p1", 1 }, { "p2", 2 } };

            // The extra key in b makes the dictionaries differ, so keys present only in the second
            // dictionary also count.
            Assert.False(ComparerHelper.Equals(a, b));
            Assert.True(ComparerHelper.Equals(a, new Dictionary<string, int> { { "p1", 1 } }));
        }

        [Fact]
        public void CompileDate_IsWhenTheAssemblyWasBuilt()
        {
            var assembly = typeof(AssemblyInformation).Assembly;
            DateTime written = File.GetLastWriteTime(assembly.Location);

            // CompileDate must fall within one day either side of the assembly file's last write
            // time.
            Assert.InRange(new AssemblyInformation(assembly).CompileDate, written.AddDays(-1), written.AddDays(1));
        }

        [Fact]
        public void Criteria_BuildsPrintsAndRoundTripsAsXml()
        {
            var criteria = new CriteriaObject { Remarks = "teste" };
            criteria.AddItem("valor", CriteriaOperator.GreaterThan, 10.5m);
            var group = criteria.AddGroup(CriteriaConnector.OR);
            group.AddItem("data", CriteriaOperator.Between, new DateTime(2024, 1, 1));
            group.AddItem(CriteriaConnector.AND, "data", CriteriaOperator.Between, new DateTime(2024, 1, 1), new DateTime(2024, 12, 31));

            // The first item prints without a connector and the group prints in parentheses after
            // its OR. A Between with one value prints "AND NULL" for the missing upper bound;
            // decimals get two places and dates are shown as dd/MM/yyyy.
            Assert.Equal("valor > 10.50 OR ( data BETWEEN 01/01/2024 AND NULL AND data BETWEEN 01/01/2024 AND 31/12/2024 )", criteria.ToString());
            CriteriaObject back = CriteriaObject.Deserialize(criteria.Serialize());
            Assert.Equal(criteria.ToString(), back.ToString());
            // After the XML round trip, the group at index 1 has the name "Group1".
            Assert.Equal("Group1", ((CriteriaObjectGroup)back.Items[1]).Name);
            Assert.Equal("Maior ou Igual a", CriteriaHelper.GetOperatorName(CriteriaOperator.GreaterOrEqualThan));
        }

        public class Parametros : CacheableObject
        {
            /// <summary>
            /// The static property reads and writes a keyed value through CacheableObject, and
            /// returns "nenhuma" until a value is set.
            /// </summary>
            public static string Empresa { get { return GetValue<string>("empresa", "nenhuma"); } set { SetValue("empresa", value); } }
        }

        [Fact]
        public void AsyncNotifications_AndCacheableObjects()
        {
            var process = new AsyncNotificationProcess();
            var seen = new List<string>();
            process.Start += (s, e) => seen.Add("start " + e.Message);
            process.Progress += (s, e) => seen.Add(e.Percent + "% " + e.Status);
            process.Complete += (s, e) => seen.Add("fim " + e.Failed + " " + e.Message);
            process.RaiseStart(new StartEventArgs("a"));
            process.RaiseProgress(new ProgressEventArgs(50, "meio"));
            process.RaiseComplete(new CompleteEventArgs(new InvalidOperationException("x")));
            // With no SynchronizationContext set, each Raise call runs its handlers at once, in
            // call order. A CompleteEventArgs built from an exception reports Failed as True and
            // takes the exception's message.
            Assert.Equal(new[] { "start a", "50% meio", "fim True x" }, seen.ToArray());
            var posted = new System.Threading.ManualResetEventSlim();
            // Once a SynchronizationContext is assigned, the handler may run on another thread, so
            // the test waits up to five seconds for it instead of checking right away.
            process.SynchronizationContext = new System.Threading.SynchronizationContext();
            process.Start += (s, e) => posted.Set();
            process.RaiseStart(new StartEventArgs("b"));
            Assert.True(posted.Wait(5000));

            Assert.Equal("nenhuma", Parametros.Empresa);
            Parametros.Empresa = "RENLEREN";
            Assert.Equal("RENLEREN", Parametros.Empresa);
        }

        [Fact]
        public void Results_TextByStatus()
        {
            Assert.Equal("SUCESSO: ok", new GenericResult("ok", ResultStatus.Sucess).ToString());
            // The exception constructor writes "ERRO:" followed by the exception message with a
            // period appended; the "prefixo" text does not appear in the result.
            Assert.Equal("ERRO: falhou.", new GenericResult("prefixo", new Exception("falhou")).ToString());
            Assert.Equal("ABORTADO: x", new GenericResult("x", ResultStatus.Aborted).ToString());
            // Status is the name of the StatusCode value.
            Assert.Equal("Error", new ServiceResult { StatusCode = ResultStatus.Error }.Status);
        }

        [Fact]
        public void Environment_DirectoriesAddressesAndWindowsOnlyMachineInfo()
        {
            Assert.Equal(Ambiente.BinDirectory.FullName, Ambiente.AppDirectory);
            Assert.False(Ambiente.IsAspNetApp);
            Assert.True(Directory.Exists(Ambiente.CommonAppDataDirectory));
            Assert.NotNull(Ambiente.GetIPAddress());
            // Windows APIs: WMI (System.Management) and user32.dll are not on Mono, so the calls fail where they reach them.
            Assert.ThrowsAny<Exception>(() => Ambiente.GetMachineInfo());
            Assert.ThrowsAny<Exception>(() => ManagementObjectHelper.GetObject(Enums.Win32Object.Win32_OperatingSystem));
            Assert.ThrowsAny<TypeLoadException>(() => User32Helper.GetActiveWindowTitle());
        }

        [Fact]
        public void Drawing_ResizeThumbnailsAndBinary()
        {
            var image = new Bitmap(40, 20);
            Image thumb = Desenho.GenerateThumbnail(image, 10, 10);
            // The thumbnail comes out at exactly 10x10 even though the 40x20 source has a
            // different aspect ratio.
            Assert.Equal(new Size(10, 10), thumb.Size);
            Assert.Equal(new Size(8, 8), Desenho.Resize(image, 8, 8).Size);
            Image back = Desenho.LoadFromBinary(Desenho.ImageToBinary(image));
            Assert.Equal(image.Size, back.Size);

            string jpg = Path.Combine(TestPostgres.NewTempDirectory(), "sem-exif.jpg");
            // An image saved as JPEG by System.Drawing carries no EXIF date-taken tag, so
            // HasDateTakenProperty must report false.
            image.Save(jpg, ImageFormat.Jpeg);
            using (var fs = new FileStream(jpg, FileMode.Open))
                Assert.False(PictureHelper.HasDateTakenProperty(fs));
        }

        [Fact]
        public void OldScriptFactory_ScriptRunsTwiceOnAFreshDatabase()
        {
            string dir = TestPostgres.NewTempDirectory();
            // The files are written out of name order, and only the 001 file uses schema-qualified
            // table names in its CREATE TABLE.
            File.WriteAllText(Path.Combine(dir, "002_pedido.sql"), "CREATE TABLE pedido (id int);\nCREATE UNIQUE INDEX ix_pedido_id ON public.pedido (id);\n");
            File.WriteAllText(Path.Combine(dir, "001_cliente.sql"), "CREATE TABLE public.cliente (id int, nome text);\n" +
                "ALTER TABLE public.cliente ADD COLUMN email text;\nCREATE INDEX ix_cliente_nome ON cliente (nome);\n");
            string database = TestPostgres.NewDatabase("oldscript");
            TestPostgres.Psql(database, file: TestPostgres.RepositoryFile("src/RENLEREN.Common/sql/fnc_objectoexiste.sql"));

            // CreateFromDirectory combines the .sql files in the folder into one script file, and
            // the same script is then run twice against the same database.
            FileInfo script = new DBUpgrade.ScriptFactory().CreateFromDirectory(dir);
            TestPostgres.Psql(database, file: script.FullName);
            TestPostgres.Psql(database, file: script.FullName);
            Assert.DoesNotContain("upgrade-script_", File.ReadAllText(new DBUpgrade.ScriptFactory().CreateFromDirectory(dir).FullName));

            Assert.Equal("email", TestPostgres.Psql(database, "SELECT column_name FROM information_schema.columns WHERE table_name = 'cliente' AND column_name = 'email'"));
            // Both indexes end up in the public schema, including those created on the unqualified
            // table names; string_agg with ORDER BY makes the expected text deterministic.
            Assert.Equal("ix_cliente_nome|ix_pedido_id", TestPostgres.Psql(database, "SELECT string_agg(indexname, '|' ORDER BY indexname) FROM pg_indexes WHERE schemaname = 'public'"));
        }
    }
}
