/*
 * Holds a markup rule with separate direct and international rates. It is tied to one supplier by
 * both WebServiceId and a WebService object, and nothing here keeps the two in sync.
 */
using System;
using System.Collections.Generic;

namespace API.Model
{
    public class Markup
    {
        public string Descricao { get; set; }
        public Double MarkupDireto { get; set; }
        public Double MarkupInternacional { get; set; }
        public Int32 WebServiceId { get; set; }

        public WebService WebService { get; set; }
        public bool Deletado { get; set; }
        public Object DeletadoPor { get; set; }
        public Object DeletadoEm { get; set; }     
        public int Id { get; set; }
        public List<object> Erros { get; set; }

    }
}
