namespace API.Model
{
    /// <summary>
    /// Corpos JSON enviados à Limber (confirmação e remarcação de reserva)
    /// </summary>
    public static class JSONLIBER
    {
        public class ObjectConfirmacao
        {
        }

        public class ObjectRemarcacao
        {
        }
    }
}
