/*
 * Groups four public fields: a flag, two ints and the Lexer L.
 */
namespace LitJson
{
    internal class FsmContext
    {
        public bool Return;
        public int NextState;
        public Lexer L;
        public int StateStack;
    }
}
