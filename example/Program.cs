// The library's one example. It does what the calling test tool does: it creates the named class,
// calls the method of that name whose count of parameters that are not out equals the count of
// arguments, and prints the return value, each out value and LastError when it is not empty.
// Usage: dotnet run --project example -- <Class> <Method> [arguments...]
using System;
using System.Linq;
using System.Reflection;

namespace ValraLor.API.FileSystem.Example
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            Type type = typeof(FileSystem).Assembly.GetType("ValraLor.API.FileSystem." + args[0], true);
            object target = Activator.CreateInstance(type);
            MethodInfo method = type.GetMethods().Single(m => m.Name == args[1] && m.GetParameters().Count(p => !p.IsOut) == args.Length - 2);
            ParameterInfo[] parameters = method.GetParameters();
            var values = new object[parameters.Length];
            int next = 2;
            foreach (ParameterInfo parameter in parameters.Where(p => !p.IsOut))
            {
                values[parameter.Position] = Parse(args[next++], parameter.ParameterType);
            }
            try
            {
                Print(method.Invoke(target, values));
            }
            catch (TargetInvocationException e)
            {
                Console.WriteLine(e.InnerException.Message);
                return 1;
            }
            foreach (ParameterInfo parameter in parameters.Where(p => p.IsOut))
            {
                Print(values[parameter.Position]);
            }
            var lastError = type.GetProperty("LastError")?.GetValue(target) as string;
            if (!string.IsNullOrEmpty(lastError))
            {
                Console.WriteLine("LastError: " + lastError);
            }
            return 0;
        }

        /// <summary>
        /// A string[,] is written as rows split by ";" and cells by ","; a bool as 1, 0, true or false.
        /// </summary>
        private static object Parse(string text, Type type)
        {
            if (type == typeof(string[,]))
            {
                string[][] rows = text.Split(';').Select(r => r.Split(',')).ToArray();
                var matrix = new string[rows.Length, rows[0].Length];
                for (int i = 0; i < rows.Length; i++)
                {
                    for (int j = 0; j < rows[i].Length; j++)
                    {
                        matrix[i, j] = rows[i][j];
                    }
                }
                return matrix;
            }
            if (type == typeof(bool))
            {
                return text == "1" || text.Equals("true", StringComparison.OrdinalIgnoreCase);
            }
            return Convert.ChangeType(text, type);
        }

        /// <summary>
        /// An array is printed one row a line, its cells split by a tab.
        /// </summary>
        private static void Print(object value)
        {
            var array = value as Array;
            if (array == null)
            {
                Console.WriteLine(value);
            }
            else if (array.Rank == 1)
            {
                Console.WriteLine(string.Join("\t", array.Cast<object>()));
            }
            else
            {
                for (int i = 0; i < array.GetLength(0); i++)
                {
                    Console.WriteLine(string.Join("\t", Enumerable.Range(0, array.GetLength(1)).Select(j => array.GetValue(i, j))));
                }
            }
        }
    }
}
