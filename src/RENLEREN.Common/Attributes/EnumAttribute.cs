/*
 * Attribute that may be placed several times on one field, each instance pairing an arbitrary
 * object Valor with a Descricao text, both plain stored properties.
 */
using System;

namespace RENLEREN.Common.Attributes
{
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public class EnumAttribute : Attribute
    {
        private string descricao;

        private object valor;

        public object Valor
        {
            get { return valor; }
            set { valor = value; }
        }

        public string Descricao
        {
            get { return descricao; }
            set { descricao = value; }
        }
    }
}
