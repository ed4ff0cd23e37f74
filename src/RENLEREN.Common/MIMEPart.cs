/*
 * Splits one MIME part's text into header values and body, using a separate regular expression for
 * each header. Each header is searched anywhere in the text, ignoring case. A header that is
 * absent leaves its property as "", since an unsuccessful match yields empty group values. Name
 * and filename may be encoded words and are decoded through Decoding.AnyToString according to
 * their one-letter encoding.
 */
using System;
using System.Text;
using System.Text.RegularExpressions;

namespace RENLEREN.Common
{
	/// <summary>
	/// Parses a single part of a MIME message.
	/// </summary>
	public class MIMEPart
	{
		#region Propriedades
		string _content_type;
		public string Content_Type
		{
			get {return _content_type;}
			set {_content_type = value;}
		}

		string _name;
		public string Name
		{
			get {return _name;}
			set {_name = value;}
		}

		string _content_transfer_encoding;
		public string Content_Transfer_Encoding
		{
			get {return _content_transfer_encoding;}
			set {_content_transfer_encoding = value;}
		}

		string _content_id;
		public string Content_ID
		{
			get {return _content_id;}
			set {_content_id = value;}
		}

		string _content_disposition;
		public string Content_Disposition
		{
			get {return _content_disposition;}
			set {_content_disposition = value;}
		}

		string _filename;
		public string Filename
		{
			get {return _filename;}
			set {_filename = value;}
		}

		string _content;
		public string Content
		{
			get {return _content;}
			set {_content = value;}
		}

		string _content_format;
		public string Content_Format
		{
			get {return _content_format;}
			set {_content_format = value;}
		}

		string _content_charset;
		public string Content_Charset
		{
			get {return _content_charset;}
			set {_content_charset = value;}
		}

		#endregion

        public MIMEPart(string pMIMEPart)
		{
            Match oMatch;
            // Optional "=?charset?X?" prefix and "?=" suffix of an encoded word: for
            // name="=?UTF-8?B?YWI=?=" the encoding group is "B" and the value is "YWI=", so the
            // value is Base64-decoded.
            string valueRegEx = @"(=\?(?<charset>.*?)\?(?<encoding>[A-Z])\?)?(?<value>.*?)(\?=)?";

			// Charset and format are read only in that order on the Content-Type line:
			// "text/plain; charset=utf-8; format=flowed" gives type "text/plain", charset "utf-8"
			// and format "flowed".
			Regex oRegEx = new Regex(@"\bContent-Type: (?<type>[^;\r\n]*);?( charset=(?<charset>.*?)){0,1}(; format=(?<format>.*?)){0,1}\r\n", RegexOptions.IgnoreCase | RegexOptions.Multiline);
			oMatch = oRegEx.Match(pMIMEPart);
			_content_type = oMatch.Groups["type"].Value;
			_content_charset = oMatch.Groups["charset"].Value;
			_content_format	= oMatch.Groups["format"].Value;

			// The word boundary keeps "filename=" from matching here, since there is no boundary
			// between "file" and "name".
			oRegEx = new Regex(@"\bName[^=]{0,}=""?" + valueRegEx + @"""?(;|\r\n)", RegexOptions.IgnoreCase | RegexOptions.Multiline);
			oMatch = oRegEx.Match(pMIMEPart);
			_name = Decoding.AnyToString(oMatch.Groups["value"].Value, oMatch.Groups["encoding"].Value);

			oRegEx = new Regex(@"\bContent-Transfer-Encoding: (.*?)\r\n", RegexOptions.IgnoreCase | RegexOptions.Multiline);
			_content_transfer_encoding = oRegEx.Match(pMIMEPart).Groups[1].Value;
		
			oRegEx = new Regex(@"\bContent-ID: (.*?)\r\n", RegexOptions.IgnoreCase | RegexOptions.Multiline);
			_content_id = oRegEx.Match(pMIMEPart).Groups[1].Value;

			// Takes the disposition type only up to a ';' on the same line, so "attachment;
			// filename=..." gives "attachment", while a bare "inline" line gives "".
			oRegEx = new Regex(@"\bContent-Disposition: (.*?);", RegexOptions.IgnoreCase | RegexOptions.Multiline);
			_content_disposition = oRegEx.Match(pMIMEPart).Groups[1].Value;

			oRegEx = new Regex(@"\bFilename\s*=""?" + valueRegEx + @"""?(\r\n|;)", RegexOptions.IgnoreCase | RegexOptions.Multiline);
			oMatch = oRegEx.Match(pMIMEPart);
			_filename = Decoding.AnyToString(oMatch.Groups["value"].Value, oMatch.Groups["encoding"].Value);

			// The body is everything after the first blank line, line breaks included, and stays
			// in its transfer encoding.
			oRegEx = new Regex(@"(\r\n){2}(?<value>.*)", RegexOptions.Singleline);
			_content = oRegEx.Match(pMIMEPart).Groups["value"].Value;
		}

		public void Clear()
		{
		  _content_type = "";
		  _name = "";
		  _content_transfer_encoding = "";
		  _content_id = "";
		  _content_disposition = "";
		  _filename = "";
		  _content = "";
		  _content_format = "";
		  _content_charset = "";
		}
	}
}
