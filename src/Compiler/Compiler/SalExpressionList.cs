using System.Collections.Generic;

namespace Elmerio.Sal.Compiler
{
    /// <summary>
    /// The argument expressions of a function call, in order.
    /// </summary>
    public class SalExpressionList : List<SALExpression>
    {
    }
}
