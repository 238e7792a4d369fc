namespace Seguranca
{
    // Base dos importadores da API (API.Model); eles não usam nenhum membro dela.
    public class cSessionControl
    {
    }
}
