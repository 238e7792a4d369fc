/*
 * Two-value enum that marks a choice as either Cnpj or Cpf.
 */
namespace API.Model
{
    public enum ItemChoiceType
    {
        /// <summary>
        /// Declared first, so Cnpj is value zero and the enum's default.
        /// </summary>
        Cnpj,

        Cpf,
    }
}
