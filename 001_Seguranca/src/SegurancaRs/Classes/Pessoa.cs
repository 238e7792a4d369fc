/*
 * Holds one person on a reservation: name and surname, room (Quarto), Tipo, birth date, Sexo, CPF,
 * plus audit entries and an error list.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Seguranca
{
    public class Pessoa
    {
        public int ReservaId { get; set; }
        public string Nome { get; set; }
        public string Sobrenome { get; set; }
        public int Quarto { get; set; }
        public int Tipo { get; set; }
        public DateTime Nascimento { get; set; }
        public string Sexo { get; set; }
        public string CPF { get; set; }
        public List<Alteracoes> Alteracoes { get; set; }
        public bool Deletado { get; set; }
        /// <summary>
        /// Idade is stored apart from Nascimento; nothing here derives one from the other.
        /// </summary>
        public int Idade { get; set; }
        public int Sequencia { get; set; }
        public int Id { get; set; }

        public List<Erros> Erros { get; set; }
    }
}
