/*
 * Routes string lookups to StringManager with typeof(S) added, so each caller passes only a
 * numeric id and its English text.
 */
using System;
using TELTATRO.CoreKit;

namespace TELTATRO.LicensingKit
{
    abstract class S :
        StringManager
    {
        public new static String Get (int id, String s) { return StringManager.Get (typeof (S), id, s); }
        public new static String Get (StringList langs, int id, String s){ return StringManager.Get (langs, typeof (S), id, s); }

        public new static String GetSL (int id, String s) { return StringManager.GetSL (typeof (S), id, s); }
    }  
}
