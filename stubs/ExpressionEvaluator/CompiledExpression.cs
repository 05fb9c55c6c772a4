// Replacement for the ExpressionEvaluator package, which no registry serves: it hands the
// expression on to NCalc and reports what NCalc cannot evaluate as InvalidOperationException.
using System;

namespace ExpressionEvaluator
{
    public class CompiledExpression
    {
        private readonly string expression;

        public CompiledExpression(string expression)
        {
            this.expression = expression;
        }

        public object Eval()
        {
            try
            {
                return new NCalc.Expression(expression).Evaluate();
            }
            catch (Exception ex)
            {
                throw new InvalidOperationException(ex.Message, ex);
            }
        }
    }
}
