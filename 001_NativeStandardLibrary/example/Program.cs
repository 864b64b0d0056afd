/*
 * Calls one public method declared on ResponseDataStoreDotNet on a database directory, picked by
 * its name and by how many arguments follow it, and prints the result. It returns 2 when there are
 * fewer than two arguments or no method fits. A DataTable prints as a tab-separated header line
 * followed by one line per row. Any other result prints as text, or "(null)" when there is none.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using ResponseTeacher;

namespace ResponseDataStoreExample
{
    /// <summary>
    /// Calls one public method of ResponseDataStoreDotNet on a database directory and prints what
    /// comes back. A list parameter takes all the arguments that are left.
    /// Usage: ResponseDataStoreExample.exe DIRECTORY METHOD [ARGUMENT...]
    /// </summary>
    internal static class Program
    {
        private static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.Error.WriteLine("usage: ResponseDataStoreExample.exe DIRECTORY METHOD [ARGUMENT...]");
                return 2;
            }
            string[] values = args.Skip(2).ToArray();
            // A method fits when its parameter count equals the number of values left. It also
            // fits when its last parameter is a List<string> and every parameter before it has a
            // value. Example: "DIR SaveMruTags f a b" leaves three values, and SaveMruTags(string,
            // List<string>) fits because 2 <= 3 + 1.
            MethodInfo method = typeof(ResponseDataStoreDotNet).GetMethods()
                .Where(m => m.Name == args[1] && m.DeclaringType == typeof(ResponseDataStoreDotNet))
                .FirstOrDefault(m => m.GetParameters().Length == values.Length
                    || (m.GetParameters().LastOrDefault()?.ParameterType == typeof(List<string>) && m.GetParameters().Length <= values.Length + 1));
            if (method == null)
            {
                Console.Error.WriteLine("no method " + args[1] + " takes " + values.Length + " arguments");
                return 2;
            }
            ParameterInfo[] parameters = method.GetParameters();
            object[] arguments = new object[parameters.Length];
            for (int i = 0; i < parameters.Length; i++)
            {
                // A List<string> parameter at index i gets every value from i onward. In the
                // example above, i = 1 gives [a, b]. When no values are left, it gets an empty
                // list.
                arguments[i] = parameters[i].ParameterType == typeof(List<string>) ? (object)values.Skip(i).ToList() : values[i];
            }
            object result = method.Invoke(new ResponseDataStoreDotNet(args[0]), arguments);
            DataTable table = result as DataTable;
            if (table == null)
            {
                Console.WriteLine(result ?? "(null)");
                return 0;
            }
            Console.WriteLine(string.Join("\t", table.Columns.Cast<DataColumn>().Select(c => c.ColumnName)));
            foreach (DataRow row in table.Rows)
            {
                // A DBNull cell prints as an empty field, because its string form is empty.
                Console.WriteLine(string.Join("\t", row.ItemArray));
            }
            return 0;
        }
    }
}
