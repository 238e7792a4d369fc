/*
 * Declares empty classes with no members, such as Erros, used as list element types by Pessoa,
 * Servico and WebService.
 */
using Newtonsoft.Json;

namespace Seguranca
{
    public class Erros
    {
    }
    public class Financiamentos
    {

    }
    public class Cartoes
    {

    }
    public class Condicoes
    {

    }
    public class Carros
    {

    }
    public class Seguros
    {

    }
    public class Tickets
    {

    }
}
