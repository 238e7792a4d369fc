/*
 * Custom attribute holding two boolean flags, IsPk and IsFk, for tagging members.
 */
using System;
using System.Web;

namespace Seguranca
{
    public class Atributo:Attribute
    {
        public bool IsPk { get; set; }
        public bool IsFk { get; set; }
    }
}
