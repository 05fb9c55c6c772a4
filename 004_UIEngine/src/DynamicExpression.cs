/*
 * Evaluates a textual expression over one numeric variable v by compiling it at run time into a
 * small static class and invoking it. Each public overload names the C# type of the variable, and
 * any failure falls back to the variable's plain string form.
 */
using System;
using System.CodeDom;
using System.CodeDom.Compiler;
using Microsoft.CSharp;
using System.Diagnostics;

namespace UI_Engine
{
    internal static class DynamicExpression
    {
        /// <summary>
        /// The placeholders are filled by string replacement, and the expression must produce a
        /// string because it is returned from a method declared to return string.
        /// </summary>
        const string source = @"using System;
        public static class Expression_Evaluator
        {
            public static string Evaluate(<!datatype!> v)
            {
                return <!expression!>;
            }
        }
        ";

        public static string Evaluate(string expression, int variableV)
        {
            try
            {
                // The entity &amp;apos; is turned into an apostrophe, which the core method then
                // turns into a double quote.
                return Evaluate(expression.Replace("&amp;apos;", "'"), "int", variableV);
            }
            catch
            {
                return variableV.ToString();
            }
        }

        public static string Evaluate(string expression, long variableV)
        {
            try
            {
                return Evaluate(expression.Replace("&amp;apos;", "'"), "long", variableV);
            }
            catch
            {
                return variableV.ToString();
            }
        }

        public static string Evaluate(string expression, float variableV)
        {
            try
            {
                return Evaluate(expression.Replace("&amp;apos;", "'"), "float", variableV);
            }
            catch
            {
                return variableV.ToString();
            }
        }

        
        public static string Evaluate(string expression, double variableV)
        {
            try
            {
                return Evaluate(expression.Replace("&amp;apos;", "'"), "double", variableV);

            }
            catch
            {
                return variableV.ToString();
            }
        }

        // Hide methods that evaluates dynamic expressions from appearing in stack trace
        [DebuggerNonUserCode]
        static string Evaluate(string expression, string dataType, object variable)
        {
            try
            { 
                // Single quotes in the expression become double quotes, so string literals can be
                // written with apostrophes.
                var source_replace = source.Replace("<!expression!>", expression.Replace('\'', '"')).Replace("<!datatype!>", dataType);

                CodeSnippetCompileUnit compileUnit = new CodeSnippetCompileUnit(source_replace);

                CSharpCodeProvider CSProvider = new CSharpCodeProvider();
                CompilerParameters Parameters = new CompilerParameters();


                // Every call compiles a new assembly with default compiler parameters. Example:
                // "(v * 2).ToString()" with int 3 returns "6", while "v * 2" fails to compile
                // because it is not a string, so "3" is returned.
                return (string)CSProvider.CompileAssemblyFromDom(Parameters, compileUnit).
                        CompiledAssembly.GetType("Expression_Evaluator").GetMethod("Evaluate").Invoke(null, new[] { variable });
            }
            catch (Exception)
            {
                return variable.ToString();
            }
        }


    }
}
