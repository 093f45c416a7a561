/*
 * Immutable outcome of an operation. Fail is always the negation of Success, and an optional
 * numeric Code and Message are set only through the constructors.
 */
namespace Fenlebex.Componentes.AssinaturaDigital
{
    public class Result
    {
        public bool Success { get; }
        public bool Fail { get; }
        public int Code { get; }
        public string Message { get; }

        public Result(bool success)
        {
            Success = success;
            Fail = !success;
        }

        /// <summary>
        /// Each overload chains to the single-argument constructor so Success and Fail stay
        /// consistent. Fields that are not passed keep their defaults: Code is 0 and Message is
        /// null.
        /// </summary>
        public Result(bool success, int code) : this(success)
        {
            Code = code;
        }

        public Result(bool success, string message) : this(success)
        {
            Message = message;
        }

        public Result(bool success, int code, string message) : this(success)
        {
            Code = code;
            Message = message;
        }
    }
}
