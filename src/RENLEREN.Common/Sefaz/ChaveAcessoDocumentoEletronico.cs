/*
 * Splits a 44-character access key into fixed-width fields: state code, year and month, issuer
 * CNPJ, model, series, number, numeric code and check digit. The model then names the document
 * type. A null key or any other length is ignored and leaves every property unset.
 */
using System;
using System.Globalization;

namespace RENLEREN.Common.Sefaz {
    public class ChaveAcessoDocumentoEletronico : BaseObject {

        public string UFCodIBGE { get; private set; }
        public string AnoMes { get; private set; }
        public int Ano { get; private set; }
        public int Mes { get; private set; }
        public string CNPJEmitente { get; private set; }
        public string Modelo { get; private set; }
        public string Serie { get; private set; }
        public int Numero { get; private set; }
        public string CodigoNumerico { get; private set; }
        public int DigitoVerificador { get; private set; }
        public string TipoDocumento { get; private set; }

        public ChaveAcessoDocumentoEletronico() {
        }
        public ChaveAcessoDocumentoEletronico(string chaveAcesso) {
            CarregarChaveAcesso(chaveAcesso);
        }
        /// <summary>
        /// Fields by position: 0-1 state, 2-5 yyMM, 6-19 CNPJ, 20-21 model, 22-24 series, 25-33
        /// number, 34-42 numeric code, 43 check digit. Non-digit text in the number or check digit
        /// makes Convert.ToInt32 throw.
        /// </summary>
        public void CarregarChaveAcesso(string chaveAcesso) {
            if (chaveAcesso == null || chaveAcesso.Length != 44) {
                return;
            }
            UFCodIBGE = chaveAcesso.Substring(0, 2);
            AnoMes = chaveAcesso.Substring(2, 4);
            // Under the invariant culture, "2103" parses to year 2021 and month 3; a month outside
            // 01-12 makes ParseExact throw.
            Ano = DateTime.ParseExact(AnoMes, "yyMM", CultureInfo.InvariantCulture).Year;
            Mes = DateTime.ParseExact(AnoMes, "yyMM", CultureInfo.InvariantCulture).Month;
            CNPJEmitente = chaveAcesso.Substring(6, 14);
            Modelo = chaveAcesso.Substring(20, 2);
            Serie = chaveAcesso.Substring(22, 3);
            Numero = Convert.ToInt32(chaveAcesso.Substring(25, 9));
            CodigoNumerico = chaveAcesso.Substring(34, 9);
            DigitoVerificador = Convert.ToInt32(chaveAcesso.Substring(43, 1));
            switch (Modelo) {
                case "55":
                    TipoDocumento = "NF-e";
                    break;
                case "57":
                    TipoDocumento = "CT-e";
                    break;
                case "58":
                    TipoDocumento = "MDF-e";
                    break;
                default:
                    // An unknown model throws after every other property has already been filled.
                    throw new Exception(string.Format("Modelo de documento \"{0}\" não homologado.", Modelo));
            }
        }
    }
}
