/*
 * Describes a selection form: a set of column definitions plus the data it browses.
 * FormSelecao_Coluna carries display settings for one column.
 */
using System.Collections.Generic;
using System.Data;

namespace RENLEREN.Common.Types
{
    public class FormSelecao_Coluna
    {
        public string Name { get; set; }
        public int Width { get; set; }
        public string Caption { get; set; }
        public bool Group { get; set; }

        public FormSelecao_Coluna()
        {
            
        }

        /// <summary>
        /// Arguments come as name, caption, width, unlike the property order, and group defaults to
        /// false.
        /// </summary>
        public FormSelecao_Coluna(string name, string caption, int width, bool group = false)
        {
            Name = name;
            Caption = caption;
            Width = width;
            Group = group;
        }
    }

    public class FormSelecao
    {
        /// <summary>
        /// The dictionary key is separate from each column's Name; nothing here keeps the two
        /// equal.
        /// </summary>
        private Dictionary<string, FormSelecao_Coluna> colunas = new Dictionary<string, FormSelecao_Coluna>();
        public Dictionary<string, FormSelecao_Coluna> Colunas
        {
            get
            {
                return colunas;
            }
            set
            {
                colunas = value;
            }
        }

        /// <summary>
        /// Typed as object but starts as an empty DataTable, so the getter is non-null until a
        /// caller assigns null.
        /// </summary>
        private object dataSourceBrowse = new DataTable();
        public object DataSourceBrowse
        {
            get
            {
                return this.dataSourceBrowse;
            }
            set
            {
                dataSourceBrowse = value;
            }
        }
    }
}
