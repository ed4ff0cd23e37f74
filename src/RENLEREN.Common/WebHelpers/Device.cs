/*
 * Classifies a user-agent string as tablet PC, smart TV, mobile or PC. The static pattern
 * properties each join a list of regular-expression fragments into one alternation, and the
 * private Regex properties compile them case-insensitively on first use and keep them in static
 * fields shared by every instance. An instance holds one user agent fixed at construction, and
 * GetDeviceType runs the checks in a fixed priority order and returns the first category that
 * matches, falling back to PC.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace RENLEREN.Common.WebHelpers
{
    /// <summary>
    /// Classe para identificar Device
    /// </summary>
    public class Device
    {
        /// <summary>
        /// Set once by the constructor and never null, so the checks can call methods on it
        /// directly.
        /// </summary>
        private string _userAgent;

        // determine platform for certain mobile platforms
        public static string MobilePattern
        {
            get
            {
                // Each entry is a regex fragment tested anywhere in the full user agent, ignoring
                // case, so 'ip(hone|od)' matches 'iPhone'; metacharacters must be escaped as in
                // 'bada\\/' or 'up\\.(browser|link)', or a new entry will match more than
                // intended. The first entry needs 'mobile' to appear after the platform name, so
                // an Android agent without that word is classed mobile only if some other entry
                // matches.
                var pattern = new List<string>
          {
               // these are the most common
              "(android|bb\\d+|meego|ip(hone|ad)).+mobile",
              "avantgo",
              "bada\\/",
              "blackberry",
              "blazer",
              "compal",
              "elaine",
              "fennec",
              "hiptop",
              "iemobile",
              "ip(hone|od)",
              "iris",
              "kindle",
              "lge ",
              "maemo",
              "midp",
              "mmp",
              "mobile.+firefox",
              "netfront",
              "opera m(ob|in)i",
              "palm( os)?",
              "phone",
              "p(ixi|re)\\/",
              "plucker",
              "pocket",
              "psp",
              "series(4|6)0",
              "symbian",
              "treo",
              "up\\.(browser|link)",
              "vodafone",
              "wap",
              "windows ce",
              "xda",
              "xiino",

              // More
              "sm-t700",
              "gt-p1000",
              "sm-t211m"
          };
                // Joined with '|' into a single alternation, so a match on any one entry makes the
                // whole pattern match.
                return String.Join("|", pattern);
            }
        }

        public static string MobileVersionPattern
        {
            get
            {
                // These fragments are tested only against the first four characters of the user
                // agent (see IsMobile), so an entry can only match text inside that prefix, e.g.
                // 'nok(6|i)' catches an agent beginning 'Noki'. Some entries carry their own
                // top-level '|', which just adds further alternatives once everything is joined.
                var pattern = new List<string>
          {
              "1207",
              "6310",
              "6590",
              "3gso",
              "4thp",
              "50[1-6]i",
              "770s",
              "802s",
              "a wa",
              "abac",
              "ac(er|oo|s\\-)",
              "ai(ko|rn)",
              "al(av|ca|co)",
              "amoi",
              "an(ex|ny|yw)",
              "aptu",
              "ar(ch|go)",
              "as(te|us)",
              "attw",
              "au(di|\\-m|r |s )",
              "avan",
              "be(ck|ll|nq)",
              "bi(lb|rd)",
              "bl(ac|az)",
              "br(e|v)w",
              "bumb",
              "bw\\-(n|u)",
              "c55\\/",
              "capi",
              "ccwa",
              "cdm\\-",
              "cell",
              "chtm",
              "cldc",
              "cmd\\-",
              "co(mp|nd)",
              "craw",
              "da(it|ll|ng)",
              "dbte",
              "dc\\-s",
              "devi",
              "dica",
              "dmob",
              "do(c|p)o",
              "ds(12|\\-d)",
              "el(49|ai)",
              "em(l2|ul)",
              "er(ic|k0)",
              "esl8",
              "ez([4-7]0|os|wa|ze)",
              "fetc",
              "fly(\\-|_)",
              "g1 u",
              "g560",
              "gene",
              "gf\\-5",
              "g\\-mo",
              "go(\\.w|od)",
              "gr(ad|un)",
              "haie",
              "hcit",
              "hd\\-(m|p|t)",
              "hei\\-",
              "hi(pt|ta)",
              "hp( i|ip)",
              "hs\\-c",
              "ht(c(\\-| |_|a|g|p|s|t)|tp)",
              "hu(aw|tc)",
              "i\\-(20|go|ma)",
              "i230",
              "iac( |\\-|\\/)",
              "ibro",
              "idea",
              "ig01",
              "ikom",
              "im1k",
              "inno",
              "ipaq",
              "iris",
              "ja(t|v)a",
              "jbro",
              "jemu",
              "jigs",
              "kddi",
              "keji",
              "kgt( |\\/)",
              "klon",
              "kpt ",
              "kwc\\-",
              "kyo(c|k)",
              "le(no|xi)",
              "lg( g|\\/(k|l|u)|50|54|\\-[a-w])",
              "libw",
              "lynx",
              "m1\\-w",
              "m3ga",
              "m50\\/",
              "ma(te|ui|xo)",
              "mc(01|21|ca)",
              "m\\-cr",
              "me(rc|ri)",
              "mi(o8|oa|ts)",
              "mmef",
              "mo(01|02|bi|de|do|t(\\-| |o|v)|zz)",
              "mt(50|p1|v )",
              "mwbp",
              "mywa",
              "n10[0-2]",
              "n20[2-3]",
              "n30(0|2)",
              "n50(0|2|5)",
              "n7(0(0|1)|10)",
              "ne((c|m)\\-|on|tf|wf|wg|wt)",
              "nok(6|i)",
              "nzph",
              "o2im",
              "op(ti|wv)",
              "oran",
              "owg1",
              "p800",
              "pan(a|d|t)",
              "pdxg",
              "pg(13|\\-([1-8]|c))",
              "phil",
              "pire",
              "pl(ay|uc)",
              "pn\\-2",
              "po(ck|rt|se)",
              "prox",
              "psio",
              "pt\\-g",
              "qa\\-a",
              "qc(07|12|21|32|60|\\-[2-7]|i\\-)",
              "qtek",
              "r380",
              "r600",
              "raks",
              "rim9",
              "ro(ve|zo)",
              "s55\\/",
              "sa(ge|ma|mm|ms|ny|va)",
              "sc(01|h\\-|oo|p\\-)",
              "sdk\\/",
              "se(c(\\-|0|1)|47|mc|nd|ri)",
              "sgh\\-",
              "shar",
              "sie(\\-|m)",
              "sk\\-0|sl(45|id)",
              "sm(al|ar|b3|it|t5)",
              "so(ft|ny)",
              "sp(01|h\\-|v\\-|v )",
              "sy(01|mb)",
              "t2(18|50)",
              "t6(00|10|18)",
              "ta(gt|lk)",
              "tcl\\-",
              "tdg\\-",
              "tel(i|m)",
              "tim\\-",
              "t\\-mo",
              "to(pl|sh)",
              "ts(70|m\\-|m3|m5)",
              "tx\\-9",
              "up(\\.b|g1|si)",
              "utst",
              "v400",
              "v750",
              "veri",
              "vi(rg|te)",
              "vk(40|5[0-3]|\\-v)",
              "vm40",
              "voda",
              "vulc",
              "vx(52|53|60|61|70|80|81|83|85|98)",
              "w3c(\\-| )",
              "webc",
              "whit",
              "wi(g |nc|nw)",
              "wmlb",
              "wonu",
              "x700",
              "yas\\-",
              "your",
              "zeto",
              "zte\\-",
          };
                return String.Join("|", pattern);
            }
        }

        public static string TVPattern
        {
            get
            {
                // Entries may already contain '|' alternatives; joining them with '|' flattens
                // everything into one alternation matched anywhere in the agent, ignoring case.
                var pattern = new[]
          {
            // Samsung SmartTV
            "InettvBrowser",
            // LG SmartTV
            "SMART-TV",
            // LG WebOS SmartTV
            "SmartTV|Web0S",
            // Panasonic SmartTV
            "Viera",
            // Sharp SmartTV
            "AQUOSBrowser|AQUOS-AS",
            // Sony SmartTV, Bravia/Blueray
            "SonyDTV|SonyBDP|SonyCEBrowser",
            // Philips
            "NETTV\\/",
            // LG NetCast Mediabox, 3D, 4K
            String.Format("LG NetCast\\.(TV|Media)-([0-9]*)"),
            // Toshiba
            "Toshiba_?TP\\/|TSBNetTV\\/",
            // Browser for Philips TP Vision TVs
            "mbxtWebKit\\/([0-9.]*)"
          };
                return String.Join("|", pattern);
            }
        }

        private static Regex _mobileCheck;
        private static Regex MobileCheck
        {
            // Built from MobilePattern on first access and cached in the static field, so the
            // pattern list is turned into a Regex once and then reused by every instance.
            get { return _mobileCheck ?? (_mobileCheck = new Regex(MobilePattern, RegexOptions.IgnoreCase | RegexOptions.Multiline)); }
        }

        private static Regex _mobileVersionCheck;
        private static Regex MobileVersionCheck
        {
            // Cached the same way as MobileCheck, from MobileVersionPattern.
            get { return _mobileVersionCheck ?? (_mobileVersionCheck = new Regex(MobileVersionPattern, RegexOptions.IgnoreCase | RegexOptions.Multiline)); }
        }

        private static Regex _tvCheck;
        private static Regex TVCheck
        {
            // Cached the same way as MobileCheck, from TVPattern.
            get { return _tvCheck ?? (_tvCheck = new Regex(TVPattern, RegexOptions.IgnoreCase | RegexOptions.Multiline)); }
        }

        private static Regex _tabletPC;


        /// <summary>
        /// Cria uma instância de Device
        /// </summary>
        /// <param name="userAgent">Instancia de user agent</param>
        public Device(String userAgent)
        {
            // A null agent is rejected here; an empty string is accepted, matches no pattern and
            // ends up classified as PC.
            if (userAgent == null)
                throw new ArgumentNullException("userAgent");

            _userAgent = userAgent;
        }

        /// <summary>
        /// Pega a instância de dispositivo.
        /// </summary>
        /// <returns>DeviceType</returns>
        public DeviceType GetDeviceType()
        {
            // The order sets priority when an agent fits several categories: an agent containing
            // 'Tablet PC' and also 'phone' is TabletPC, and one matching a TV pattern and a mobile
            // pattern is TV.
            if (IsTabletOC())
                return DeviceType.TabletPC;

            if (IsSmartTV())
                return DeviceType.TV;

            if (IsMobile())
                return DeviceType.Mobile;

            // PC is the default when nothing matches, including for an empty user agent.
            return DeviceType.PC;
        }

        /// <summary>
        /// Detecta se é um dispositivo mobile.
        /// </summary>
        /// <returns>true se for dispositivo mobile</returns>
        private Boolean IsMobile()
        {
            // True when the full agent matches a mobile pattern or its first four characters match
            // a version prefix; Math.Min keeps Substring in range for shorter agents, so a
            // three-character agent 'abc' is tested whole.
            if (MobileCheck.IsMatch(_userAgent) ||
                 MobileVersionCheck.IsMatch(_userAgent.Substring(0, Math.Min(4, _userAgent.Length))))
                return true;

            return false;
        }

        private Boolean IsSmartTV()
        {
            // Matches the TV patterns anywhere in the agent, ignoring case.
            return TVCheck.IsMatch(_userAgent);
        }

        private Boolean IsTabletOC()
        {
            // A plain substring test after lower-casing, with no regex involved, so any agent
            // containing 'Tablet PC' in any casing counts.
            return _userAgent.ToLower().Contains("tablet pc");
        }
    }
}
