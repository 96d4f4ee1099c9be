using System.Linq.Expressions;

namespace Torritix.Obviria.FrameworkCore.ObjectExtension
{
    /// <summary>
    /// Provides expression extension method.
    /// </summary>
    public static class ExpressionOperator
    {
        /// <summary>
        /// Perform expression '!'.
        /// </summary>
        /// <typeparam name="T">The type of original expression.</typeparam>
        /// <param name="expr">The original expression.</param>
        /// <returns>The logical complement of sub-expression given in original expression.</returns>
        public static Expression<T> Not<T>(this Expression<T> expr)
        {
            // The result reuses the original parameters, so it compiles as a lambda of the same
            // signature.
            return Expression.Lambda<T>(Expression.Not(expr.Body), expr.Parameters);
        }

        /// <summary>
        /// Perform expression '&&'.
        /// </summary>
        /// <typeparam name="T">The type of left expression.</typeparam>
        /// <param name="exprLeft">The left expression.</param>
        /// <param name="exprRight">The right expression.</param>
        /// <returns>The logical AND result of given expressions.</returns>
        public static Expression<T> And<T>(this Expression<T> exprLeft, Expression<T> exprRight)
        {
            // The right lambda is invoked with the left lambda's first parameter instead of
            // sharing parameters, so the two may use separate parameter objects; only the first
            // parameter is passed, so this works only for single-argument predicates. Some LINQ
            // providers cannot translate Invoke.
            return Expression.Lambda<T>(Expression.AndAlso(exprLeft.Body, Expression.Invoke(exprRight, exprLeft.Parameters[0])), exprLeft.Parameters);
        }

        /// <summary>
        /// Perform expression '||'.
        /// </summary>
        /// <typeparam name="T">The type of left expression.</typeparam>
        /// <param name="exprLeft">The left expression.</param>
        /// <param name="exprRight">The right expression.</param>
        /// <returns>The logical OR result of given expressions.</returns>
        public static Expression<T> Or<T>(this Expression<T> exprLeft, Expression<T> exprRight)
        {
            return Expression.Lambda<T>(Expression.OrElse(exprLeft.Body, Expression.Invoke(exprRight, exprLeft.Parameters[0])), exprLeft.Parameters);
        }
    }
}
