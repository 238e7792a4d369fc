/*
 * Validates Brazilian CNPJ and CPF numbers by recomputing their two mod-11 check digits from the
 * leading digits and comparing them with the last two. Both methods strip the usual punctuation
 * first, reject a wrong length or any non-digit character, and hold no state.
 */
using System;
using System.Web;

namespace Seguranca
{
    public class cVerificaDigito
    {

        public Boolean verificaCNPJ(string cnpj)
        {
            int[] digitos1 = { 5, 4, 3, 2, 9, 8, 7, 6, 5, 4, 3, 2 };
            int[] digitos2 = { 6, 5, 4, 3, 2, 9, 8, 7, 6, 5, 4, 3, 2 };
            int soma;
            int resto;
            string digito;
            string tempCnpj;

            // The argument must not be null, because Trim runs before any check. Dots, hyphens and
            // slashes are removed so a formatted CNPJ reduces to its 14 digits.
            cnpj = cnpj.Trim();
            cnpj = cnpj.Replace(".", "").Replace("-", "").Replace("/", "");

            if (cnpj.Length != 14)
                return false;

            // Rejecting non-digits here keeps the int.Parse calls below from throwing.
            foreach (char c in cnpj)
                if (c < '0' || c > '9')
                    return false;

            // Valida dígito referente ao 13° dígito
            tempCnpj = cnpj.Substring(0, 12); // Recupera os 12 primeiros dígitos do CNPJ que se deseja validar
            soma = 0;

            for (int i = 0; i < 12; i++)
                soma += int.Parse(tempCnpj[i].ToString()) * digitos1[i];

            // A remainder of 0 or 1 gives digit 0, otherwise the digit is 11 minus the remainder:
            // a sum of 200 leaves 200 % 11 = 2, so the digit is 9.
            resto = (soma % 11);
            if (resto < 2)
                resto = 0;
            else
                resto = 11 - resto;

            digito = resto.ToString();
            tempCnpj = tempCnpj + digito;
            soma = 0;

            // valida 14° dígito
            for (int i = 0; i < 13; i++)
                soma += int.Parse(tempCnpj[i].ToString()) * digitos2[i];

            resto = (soma % 11);
            if (resto < 2)
                resto = 0;
            else
                resto = 11 - resto;

            // The two computed digits are joined as a string and compared with the CNPJ's last two
            // characters.
            digito = digito + resto.ToString();
            tempCnpj = cnpj.Substring(0, 14); //Recupera todo o CNPJ

            if ((tempCnpj[12].ToString() + tempCnpj[13].ToString()) == digito)
                return true;
            else
                return false;
        }

        public Boolean verificaCPF(string cpf)
        {
            int[] multiplicador1 = new int[9] { 10, 9, 8, 7, 6, 5, 4, 3, 2 };
            int[] multiplicador2 = new int[10] { 11, 10, 9, 8, 7, 6, 5, 4, 3, 2 };
            string tempCpf;
            string digito;
            int soma = 0;
            int resto;
            // As with CNPJ, a null cpf throws at Trim. Only dots and hyphens are removed, so a CPF
            // written with a slash fails the length or digit check.
            cpf = cpf.Trim();
            cpf = cpf.Replace(".", "").Replace("-", "");

            if (cpf.Length != 11)
                return false;

            foreach (char c in cpf)
                if (c < '0' || c > '9')
                    return false;

            tempCpf = cpf.Substring(0, 9);

            for (int i = 0; i < 9; i++)
                soma += int.Parse(tempCpf[i].ToString()) * multiplicador1[i];

            resto = soma % 11;

            if (resto < 2)
                resto = 0;
            else
                resto = 11 - resto;

            digito = resto.ToString();

            tempCpf = tempCpf + digito;

            soma = 0;

            for (int i = 0; i < 10; i++)
                soma += Convert.ToInt32(tempCpf[i].ToString()) * multiplicador2[i];

            resto = soma % 11;

            if (resto < 2)
                resto = 0;
            else
                resto = 11 - resto;

            digito = digito + resto;

            tempCpf = cpf.Substring(0, 11);

            if ((tempCpf[9].ToString() + tempCpf[10].ToString()) == digito)
                return true;
            else
                return false;
        }
    }
}
