/*
 * Tests the serialization helpers and the WCF binding builder. A sample settings object goes
 * through each serializer pair, a file save and load, and a comparison with ComparerHelper.
 * Further tests cover DataTable XML, merging a partial XML file into an existing object, the
 * errors raised for bad XML, and PreSerialize cleaning and validation driven by SchemaElementInfo.
 * The last test checks the HTTP, WS and custom bindings built for each option set.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Xml;
using RENLEREN.Common.Attributes;
using RENLEREN.Tests;
using Xunit;

namespace RENLEREN.Common.Tests
{
    public class SerializationTests
    {
        /// <summary>
        /// The properties mix a string with XML-special characters, a list, a nested object, a
        /// nullable and an enum, so each serializer must handle every kind.
        /// </summary>
        public class Preferencias : SerializableBaseType<Preferencias>
        {
            public string Nome { get; set; }
            public int Tamanho { get; set; }
            public List<string> Recentes { get; set; }
            public Janela Janela { get; set; }
            public int? Zoom { get; set; }
            public DayOfWeek Dia { get; set; }
        }

        public class Janela
        {
            public int Largura { get; set; }
        }

        public class Nota
        {
            /// <summary>
            /// Description is the label shown in messages in place of the property name, and
            /// MaxLength is the limit that truncation and validation use.
            /// </summary>
            [SchemaElementInfo(Required = true, MaxLength = 10, Description = "Nome do emitente")]
            public string Emitente { get; set; }

            [SchemaElementInfo(FixedLength = 2)]
            public string UF { get; set; }

            [SchemaElementInfo(Required = true)]
            public string Serie { get; set; }
        }

        private static Preferencias Sample()
        {
            // Zoom is left null and Dia keeps its default, Sunday, so the round trips also cover
            // unset values.
            return new Preferencias { Nome = "ação & <teste>", Tamanho = 3, Recentes = new List<string> { "a", "b" }, Janela = new Janela { Largura = 800 } };
        }

        [Fact]
        public void SettingsObject_GoesToXmlAndBackUnchanged()
        {
            var original = Sample();
            // The path points into a subfolder that the test does not create itself before saving
            // there.
            string dir = Path.Combine(TestPostgres.NewTempDirectory(), "novo");

            Assert.True(Helpers.ComparerHelper.Equals(original, Preferencias.Deserialize(original.Serialize())));
            Assert.True(Helpers.ComparerHelper.Equals(original, SerializationHelper.Deserialize<Preferencias>(SerializationHelper.XmlSerialize(original, true, true))));
            Assert.True(Helpers.ComparerHelper.Equals(original, SerializationHelper.XDeserialize<Preferencias>(original.XSerialize(System.Text.Encoding.UTF8), System.Text.Encoding.UTF8)));
            Assert.True(Helpers.ComparerHelper.Equals(original, Preferencias.XDeserialize(original.XSerialize())));
            Assert.True(Helpers.ComparerHelper.Equals(original, Preferencias.DataContractDeserialize(original.DataContractSerialize())));

            SerializationHelper.SerializeAndSave(original, Path.Combine(dir, "prefs.xml"));
            Assert.True(Helpers.ComparerHelper.Equals(original, SerializationHelper.DeserializeFrom<Preferencias>(Path.Combine(dir, "prefs.xml"))));
            // A missing file gives null from DeserializeFrom rather than an exception.
            Assert.Null(SerializationHelper.DeserializeFrom<Preferencias>(Path.Combine(dir, "nao-existe.xml")));
            Assert.True(Helpers.ComparerHelper.Equals(original, Preferencias.LoadFromFile(Path.Combine(dir, "prefs.xml"))));
            Assert.Contains("<Nome>ação &amp; &lt;teste&gt;</Nome>", SerializationHelper.Serialize(original).OuterXml);
        }

        [Fact]
        public void DataTable_GoesToXmlAndBack()
        {
            var table = new DataTable("itens");
            table.Columns.Add("id", typeof(int));
            table.Columns.Add("nome", typeof(string));
            table.Rows.Add(1, "um");
            // The null name has to come back as DBNull, and the id column must keep its int type.
            table.Rows.Add(2, null);

            DataTable back = SerializationHelper.DeserializeDataTable(SerializationHelper.SerializeDataTable(table).OuterXml);

            Assert.Equal("itens", back.TableName);
            Assert.Equal(typeof(int), back.Columns["id"].DataType);
            Assert.Equal("um", back.Rows[0]["nome"]);
            Assert.Equal(DBNull.Value, back.Rows[1]["nome"]);
        }

        [Fact]
        public void Merge_FillsOnlyWhatTheFileHolds()
        {
            string file = Path.Combine(TestPostgres.NewTempDirectory(), "merge.xml");
            // The file has no Tamanho element, so Merge must leave that property as it was.
            File.WriteAllText(file, "<Preferencias><Nome>novo</Nome><Recentes><string>x</string></Recentes><Janela><Largura>1024</Largura></Janela><Zoom>2</Zoom><Dia>Friday</Dia></Preferencias>");
            var prefs = new Preferencias { Nome = "velho", Tamanho = 9, Recentes = new List<string> { "a" } };
            var settings = new Preferencias();

            SerializationHelper.Merge(prefs, file);
            Serializacao.Merge(settings, file);

            Assert.Equal(new object[] { 2, DayOfWeek.Friday, 2, DayOfWeek.Friday }, new object[] { prefs.Zoom, prefs.Dia, settings.Zoom, settings.Dia });

            Assert.Equal("novo", prefs.Nome);
            Assert.Equal(9, prefs.Tamanho);
            // Merge overwrites scalars but adds the file's list items to the existing list, so "a"
            // is kept and "x" follows it. The Janela object that was null is created from the
            // file.
            Assert.Equal(new[] { "a", "x" }, prefs.Recentes.ToArray());
            Assert.Equal(1024, prefs.Janela.Largura);
        }

        [Fact]
        public void MalformedXml_GivesTheErrorTheCodeReports()
        {
            // The unclosed element makes XmlException carry the helper's own message prefix.
            var ex = Assert.Throws<XmlException>(() => SerializationHelper.Deserialize<Preferencias>("<Preferencias><Nome>x</Preferencias>"));
            Assert.StartsWith("Ocorreu um erro ao tentar deserializar o XML para o tipo " + typeof(Preferencias) + ". O Conteúdo do arquivo não corresponde a um Xml válido.", ex.Message);

            // Well-formed XML with the wrong root element gives a plain Exception with only the
            // first sentence of the message.
            var wrongType = Assert.Throws<Exception>(() => SerializationHelper.Deserialize<Preferencias>("<Outro><Nome>x</Nome></Outro>"));
            Assert.Equal("Ocorreu um erro ao tentar deserializar o XML para o tipo " + typeof(Preferencias) + ".", wrongType.Message);

            Preferencias result;
            Exception error;
            // The try-style overload returns false and hands the XmlException back through its out
            // parameter.
            Assert.False(Preferencias.Deserialize("<nada", out result, out error));
            Assert.IsType<XmlException>(error);
        }

        [Fact]
        public void PreSerialize_CleansAndValidatesBySchemaInfo()
        {
            var nota = new Nota { Emitente = "José  da\r\nSilva Comércio", UF = "SPX" };
            var helper = new SerializationHelper();

            // Diacritics are removed and the CRLF is dropped with no space added. The result,
            // "Jose  daSilva Comercio", is then cut to its first 10 characters, "Jose  daSi"; the
            // double space stays because extra spaces are not removed here.
            helper.PreSerialize(nota, PreSerializeOptions.Validar | PreSerializeOptions.RemoverCaracteresEspeciais | PreSerializeOptions.RemoverQuebrasLinha | PreSerializeOptions.TruncarTextosParaCaber);

            Assert.Equal("Jose  daSi", nota.Emitente);
            // Emitente is not reported because it was truncated to fit. UF "SPX" breaks
            // FixedLength 2, and the null Serie breaks Required.
            Assert.Equal(2, helper.Mensagens.Count);
            Assert.Contains("O preenchimento da tag \"UF\" (UF) do grupo \"Nota\" está incorreto (SPX). Preencha com 2 caracteres.", helper.Mensagens);
            Assert.Contains("O preenchimento da tag \"Serie\" (Serie) do grupo \"Nota\" é obrigatório.", helper.Mensagens);

            helper.PreSerialize(new Nota { Emitente = "Nome muito comprido", UF = "SP", Serie = "1" }, PreSerializeOptions.Validar);
            // Mensagens holds only this call's messages, so the earlier two are gone and the
            // single message names the field by its Description.
            Assert.Equal("O preenchimento da tag \"Emitente\" (Nome do emitente) do grupo \"Nota\" está incorreto (Nome muito comprido). O valor da tag não pode ultrapassar o tamanho de 10 caractere(s).", Assert.Single(helper.Mensagens));

            nota = new Nota { Emitente = " Ana  Maria " };
            // This option trims both ends and collapses repeated inner spaces to one.
            helper.PreSerialize(nota, PreSerializeOptions.RemoverEspacosDesnessarios);
            Assert.Equal("Ana Maria", nota.Emitente);
        }

        [Fact]
        public void ServiceModelHelper_BuildsTheBindingsAskedFor()
        {
            var options = ServiceModelHelper.HttpBindingOptions.UseMaxDataLength | ServiceModelHelper.HttpBindingOptions.UseMaxTimeOut;

            BasicHttpBinding basic = ServiceModelHelper.NewBasicHttpBinding(options);
            // UseMaxDataLength raises the message size and reader quotas to int.MaxValue, and
            // UseMaxTimeOut sets a ten-minute send timeout.
            Assert.Equal(int.MaxValue, basic.MaxReceivedMessageSize);
            Assert.Equal(TimeSpan.FromMinutes(10), basic.SendTimeout);
            Assert.Equal(int.MaxValue, basic.ReaderQuotas.MaxStringContentLength);
            // An https address makes the helper return a BasicHttpsBinding even with no options.
            Assert.IsType<BasicHttpsBinding>(ServiceModelHelper.NewBasicHttpBinding(ServiceModelHelper.HttpBindingOptions.None, "https://servico"));

            // The security mode follows the address scheme: Transport for https and None for http.
            Assert.Equal(SecurityMode.Transport, ServiceModelHelper.NewWSHttpBinding(options, "https://servico").Security.Mode);
            Assert.Equal(SecurityMode.None, ServiceModelHelper.NewWSHttpBinding(ServiceModelHelper.HttpBindingOptions.None, "http://servico").Security.Mode);
            // With no options, the WCF default message size of 65536 is kept.
            Assert.Equal(65536, ServiceModelHelper.NewWSHttpBinding().MaxReceivedMessageSize);

            CustomBinding custom = ServiceModelHelper.NewCustomBinding(options, MessageVersion.Soap12, true);
            // With true as the last argument, the custom binding uses an HTTPS transport that
            // requires a client certificate.
            Assert.True(custom.Elements.Find<HttpsTransportBindingElement>().RequireClientCertificate);
            Assert.Equal(MessageVersion.Soap12, custom.Elements.Find<TextMessageEncodingBindingElement>().MessageVersion);
        }
    }
}
