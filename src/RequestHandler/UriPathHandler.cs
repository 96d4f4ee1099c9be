/*
 * Maps URI paths to methods of a provider type marked with UriPathInvokeAttribute and calls them
 * with the path's segments as string arguments. A static constructor scans TProvider once. For
 * each marked method it compiles a delegate that takes the provider followed by one string per
 * template segment after the method name, and files it under that name. Each handler creates its
 * own provider. Handle splits the incoming path, finds the delegate by its first segment and gives
 * the remaining segments to Executor, which casts the delegate to the Func type matching their
 * count.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Linq.Expressions;
using System.Collections.Generic;

namespace Torritix.Obviria.FrameworkCore.RequestHandler
{
    /// <summary>
    /// Handles the call to a positional argument constructor which takes any number of string arguments up to 15 and
    /// returns provider 'TProvider'
    /// Please note: format of the method invocation is defined as following
    /// '/Method_Name/Argument_1/Argument_2' 
    /// Where 'Method_Name' is REQUIRED. 'Argument_n' is OPTIONAL.
    /// </summary>
    public sealed class UriPathHandler<TProvider> : IUriPathHandler
        where TProvider : new()
    {
        /// <summary>
        /// Shared by every handler of the same TProvider and filled only by the static constructor;
        /// keys use the Dictionary default ordinal, case-sensitive comparison, so "Hello" does not
        /// find a method filed as "hello".
        /// </summary>
        private static readonly Dictionary<string, Executor> _MethodNameToExecutorMap = new Dictionary<string, Executor>();
        private readonly TProvider _Provider;

        /// <summary>
        /// Runs once per closed TProvider type before its first use; any exception thrown here,
        /// including the FormatException below or a duplicate key from Add, surfaces as a
        /// TypeInitializationException on every later use of the type.
        /// </summary>
        static UriPathHandler()
        {
            var providerType = typeof(TProvider);
            // DeclaredMethods lists only methods declared on TProvider itself, so marked methods
            // inherited from a base type are not picked up.
            foreach (var info in providerType.GetTypeInfo().DeclaredMethods)
            {
                var attr = (UriPathInvokeAttribute)info.GetCustomAttribute(typeof(UriPathInvokeAttribute));
                if( attr != null)
                {
                    // Template "/how/are/you" splits into "", "how", "are", "you": the empty first
                    // segment shows the path starts with '/', "how" is the method name, and the
                    // two remaining segments only set the argument count, their text is never
                    // used.
                    var segments = attr.PathTemplate.Split('/');
                    if (segments.Length != 0 && segments[0] == string.Empty && segments.Length > 1 && segments[1] != string.Empty)
                    {
                        var methodName = segments[1];
                        var argList = new List<ParameterExpression>
                        {
                            //// NOTE: The first Argument is the instance of the provider
                            Expression.Parameter(providerType, "Provider")
                        };
                        // Adds one string parameter per segment after the name, so "/how/are/you"
                        // yields Arg0 and Arg1, giving a three-parameter lambda counting the
                        // provider.
                        for (int i = 0; i < segments.Length - 2; ++i)
                        {
                            argList.Add(Expression.Parameter(typeof(string), $"Arg{i}"));
                        }

                        // Expression.Call checks the marked method's parameters against these
                        // string parameters, so a count or type mismatch throws here, inside the
                        // static constructor.
                        var fnDelegate = Expression.Lambda(Expression.Call(argList[0], info, argList.Skip(1)), argList).Compile();

                        // Files the delegate under the method name alone; Add throws for a name
                        // already present, for example two templates "/get/a" and "/get/a/b".
                        _MethodNameToExecutorMap.Add(methodName, new Executor(fnDelegate));
                    }
                    else
                    {
                        // Reached for templates such as "", "hello" or "//x", where the first
                        // segment is not empty or the second one is.
                        throw new System.FormatException(
                            "Expected an absolute path of a format '/MethodName/Argument1/Argument2/ArgumentN' where MethodName is required and Arguments are optional for each UriInvokeAttribute");
                    }
                }
            }
        }

        public UriPathHandler()
        {
            // The new() constraint guarantees a public parameterless constructor; an exception
            // thrown by it comes back wrapped in a TargetInvocationException.
            _Provider = Activator.CreateInstance<TProvider>();
        }

        /// <summary>
        /// Calls the method configured by the provider using the string arguments by deciphering an arbitraty string into the list of string
        /// </summary>
        /// <remarks>
        /// Path is actually a method name with the list of arguments separated by '/' like below
        /// [PROTOCOL]://host/Method_Name/Argument_1/Argument_2
        /// Method_Name is required. Arguments are optional and a Method can be defined with up to 15 arguments.
        /// </remarks>
        /// <returns>Whatever the method returns</returns>
        public object Handle(string strAbsolutePath)
        {
            // An incoming "/add/3/4" splits into "", "add", "3", "4"; a trailing slash, as in
            // "/hello/", adds one empty-string argument.
            var strPathSegmentList = strAbsolutePath.Split('/');
            if (!(strPathSegmentList.Length != 0 && strPathSegmentList[0] == string.Empty && strPathSegmentList.Length > 1 && strPathSegmentList[1] != string.Empty))
            {
                throw new FormatException(
                    "Expected URI absolute path of a format '/MethodName/Argument1/Argument2/ArgumentN' where MethodName is required and Arguments are optional");
            }

            var strMethodName = strPathSegmentList[1];
            if (_MethodNameToExecutorMap.TryGetValue(strMethodName, out var objMethodExecutor))
            {
                // Everything after the method name becomes the argument array, so "/add/3/4"
                // passes "3" and "4"; this count, not the template's, picks the cast in Executor.
                return objMethodExecutor.Invoke(_Provider, strPathSegmentList.Skip(2).ToArray());
            }

            throw new FormatException("Unable to find '" + strMethodName + "' using '" + strAbsolutePath + "' absolute path in the provider '" + typeof(TProvider).FullName + "'");
        }

        /// <summary>
        /// Supports executing a method by using Linq 'Expression' delegate as 'CallerCaller' by knowing the number of arguments that the method expects
        /// </summary>
        private sealed class Executor
        {
            /// <summary>
            /// Holds the compiled delegate untyped; its real parameter list is fixed by the
            /// template, so Invoke has to cast it back before calling.
            /// </summary>
            private readonly Delegate _Delegate;

            public Executor(Delegate fnAction)
            {
                _Delegate = fnAction;
            }

            /// <summary>
            /// Casts by the request's argument count; when the delegate's actual signature differs,
            /// such as a one-argument request to a two-argument template, the cast throws
            /// InvalidCastException.
            /// </summary>
            public object Invoke(TProvider objProvider, string[] strarrArg)
            {
                switch (strarrArg.Length)
                {
                    case 0:
                        return ((Func<TProvider, object>)_Delegate)(objProvider);
                    case 1:
                        return ((Func<TProvider, string, object>)_Delegate)(objProvider, strarrArg[0]);
                    case 2:
                        return ((Func<TProvider, string, string, object>)_Delegate)(objProvider, strarrArg[0], strarrArg[1]);
                    case 3:
                        return ((Func<TProvider, string, string, string, object>)_Delegate)(objProvider, strarrArg[0], strarrArg[1], strarrArg[2]);
                    case 4:
                        return ((Func<TProvider, string, string, string, string, object>)_Delegate)(objProvider, strarrArg[0], strarrArg[1], strarrArg[2], strarrArg[3]);
                    case 5:
                        return ((Func<TProvider, string, string, string, string, string, object>)_Delegate)(objProvider, strarrArg[0], strarrArg[1], strarrArg[2], strarrArg[3], strarrArg[4]);
                    case 6:
                        return ((Func<TProvider, string, string, string, string, string, string, object>)_Delegate)(objProvider, strarrArg[0], strarrArg[1], strarrArg[2], strarrArg[3], strarrArg[4], strarrArg[5]);
                    case 7:
                        return ((Func<TProvider, string, string, string, string, string, string, string, object>)_Delegate)(objProvider, strarrArg[0], strarrArg[1], strarrArg[2], strarrArg[3], strarrArg[4], strarrArg[5], strarrArg[6]);
                    case 8:
                        return ((Func<TProvider, string, string, string, string, string, string, string, string, object>)_Delegate)(objProvider, strarrArg[0], strarrArg[1], strarrArg[2], strarrArg[3], strarrArg[4], strarrArg[5], strarrArg[6], strarrArg[7]);
                    case 9:
                        return ((Func<TProvider, string, string, string, string, string, string, string, string, string, object>)_Delegate)(objProvider, strarrArg[0], strarrArg[1], strarrArg[2], strarrArg[3], strarrArg[4], strarrArg[5], strarrArg[6], strarrArg[7], strarrArg[8]);
                    case 10:
                        return ((Func<TProvider, string, string, string, string, string, string, string, string, string, string, object>)_Delegate)(objProvider, strarrArg[0], strarrArg[1], strarrArg[2], strarrArg[3], strarrArg[4], strarrArg[5], strarrArg[6], strarrArg[7], strarrArg[8], strarrArg[9]);
                    case 11:
                        return ((Func<TProvider, string, string, string, string, string, string, string, string, string, string, string, object>)_Delegate)(objProvider, strarrArg[0], strarrArg[1], strarrArg[2], strarrArg[3], strarrArg[4], strarrArg[5], strarrArg[6], strarrArg[7], strarrArg[8], strarrArg[9], strarrArg[10]);
                    case 12:
                        return ((Func<TProvider, string, string, string, string, string, string, string, string, string, string, string, string, object>)_Delegate)(objProvider, strarrArg[0], strarrArg[1], strarrArg[2], strarrArg[3], strarrArg[4], strarrArg[5], strarrArg[6], strarrArg[7], strarrArg[8], strarrArg[9], strarrArg[10], strarrArg[11]);
                    case 13:
                        return ((Func<TProvider, string, string, string, string, string, string, string, string, string, string, string, string, string, object>)_Delegate)(objProvider, strarrArg[0], strarrArg[1], strarrArg[2], strarrArg[3], strarrArg[4], strarrArg[5], strarrArg[6], strarrArg[7], strarrArg[8], strarrArg[9], strarrArg[10], strarrArg[11], strarrArg[12]);
                    case 14:
                        return ((Func<TProvider, string, string, string, string, string, string, string, string, string, string, string, string, string, string, object>)_Delegate)(objProvider, strarrArg[0], strarrArg[1], strarrArg[2], strarrArg[3], strarrArg[4], strarrArg[5], strarrArg[6], strarrArg[7], strarrArg[8], strarrArg[9], strarrArg[10], strarrArg[11], strarrArg[12], strarrArg[13]);
                    case 15:
                        return ((Func<TProvider, string, string, string, string, string, string, string, string, string, string, string, string, string, string, string, object>)_Delegate)(objProvider, strarrArg[0], strarrArg[1], strarrArg[2], strarrArg[3], strarrArg[4], strarrArg[5], strarrArg[6], strarrArg[7], strarrArg[8], strarrArg[9], strarrArg[10], strarrArg[11], strarrArg[12], strarrArg[13], strarrArg[14]);
                    default:
                        // Sixteen or more arguments end here; the cases stop at 15 strings because
                        // Func takes at most 16 parameters and the provider uses one.
                        throw new ArgumentOutOfRangeException(nameof(strarrArg.Length));
                }
            }
        }
    }

    /// <summary>
    /// Read by the UriPathHandler static constructor: the first segment of PathTemplate becomes the
    /// lookup name and the rest only sets the argument count.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class UriPathInvokeAttribute : Attribute
    {
        /// <summary>
        /// Marks a method within 'Provider' to be available to the 'UriPathHandler<Provider>'
        /// Please note the PathTemplate only necessary if you decided to overload a method name
        /// Please make sure to ignore the case-sensitivity of the Uri.
        /// </summary>
        public string PathTemplate { get; }

        /// <example>'[UriPathInvoke("/hello")]', '[UriPathInvoke("/hell@!%$$%%5")]', '[UriPathInvoke("/how/are/you")]'</example>
        public UriPathInvokeAttribute(string strPathTemplate)
        {
            PathTemplate = strPathTemplate;
        }
    }
}
