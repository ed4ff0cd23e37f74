namespace RENLEREN.Logging
{
    /// <summary>
    /// Both methods return exactly totalWidth characters when totalWidth is zero or more. Null or
    /// empty text becomes "--" first, longer text is cut on the right, and shorter text is padded.
    /// LPad("42", 5, '0') gives "00042", RPad("ab", 4, '.') gives "ab..", and LPad("abcdef", 3, '
    /// ') gives "abc". A negative totalWidth makes Substring throw ArgumentOutOfRangeException.
    /// </summary>
    class FormatHelper
    {
        /// <summary>
        /// Método que faz o preenchimento à esquerda em um campo com um caracter emcaso de falta de caracteres para atingir um tamanho desejado
        /// </summary>
        /// <param name="text"></param>
        /// <param name="totalWidth"></param>
        /// <param name="paddingChar"></param>
        /// <returns></returns>
        public static string LPad(string text, int totalWidth, char paddingChar)
        {
            // Se o texto for nulo, substitui por dois hífens
            if (string.IsNullOrEmpty(text))
                text = "--";

            // Se o texto ultrapassar a largura, corta o texto
            if (text.Length > totalWidth)
                return text.Substring(0, totalWidth);
            
            // Preenche o texto à esquerda até completar a largura
            return text.PadLeft(totalWidth, paddingChar);
        }

        /// <summary>
        /// Método que faz o preenchimento à direita em um campo com um caracter em caso de falta de caracteres para atingir um tamanho desejado
        /// </summary>
        /// <param name="text"></param>
        /// <param name="totalWidth"></param>
        /// <param name="paddingChar"></param>
        /// <returns></returns>
        public static string RPad(string text, int totalWidth, char paddingChar)
        {
            // Se o texto for nulo, substitui por dois hífens
            if (string.IsNullOrEmpty(text))
                text = "--";

            // Se o texto ultrapassar a largura, corta o texto
            if (text.Length > totalWidth)
                return text.Substring(0, totalWidth);

            // Preenche o texto à direita até completar a largura
            return text.PadRight(totalWidth, paddingChar);
        }
    }
}
