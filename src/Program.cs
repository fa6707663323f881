/*
 * Overwrites one column of a CompositePages row with the full text of a file read from the current
 * directory. The first argument names the file and the second picks the column: "f" for
 * PageFooter, "b" for PageContent. The row ID comes from a "var $pageID" line inside the same
 * file. Any exception along the way is caught and only its message is printed.
 */
using System;
using System.Linq;
using System.Text;
using System.Data.SqlClient;
using System.IO;
using System.Data;
using System.Configuration;
namespace RP4Update
{
    class Program
    {

        /// <summary>
        /// Read once, when the class is first used, from the "ConnectionString" entry in the
        /// application config.
        /// </summary>
        private static string ConnectionString = ConfigurationManager.ConnectionStrings["ConnectionString"].ConnectionString;

        static void Main(string[] args)
        {
            //Update from Footer.html f

            string fileName = "";
            string itemtype = "";
            // With any other argument count, fileName stays empty, so the path built below names
            // the directory itself and reading it throws into the catch.
            if (args.Length == 2)
            {
                fileName = args[0];
                itemtype = args[1];
            }
            else
            {
                Console.WriteLine(" Can't find the target file");

            }

            try
            {

                using (SqlConnection connection = new SqlConnection(ConnectionString))
                {
                connection.Open();

                string sourceDirectory = Environment.CurrentDirectory;
                sourceDirectory = string.Format(sourceDirectory + "\\{0}", fileName);
                string[] lines = System.IO.File.ReadAllLines(sourceDirectory);
                string allFileContent = System.IO.File.ReadAllText(sourceDirectory);
                // Takes the first line whose trimmed text contains the marker. If no line matches,
                // page_ID is null and the Split below throws.
                string page_ID = lines.Where(x => x.Trim().Contains("var $pageID")).FirstOrDefault();
                    
                // Keeps only the text between the first and second '=' and strips quotes and
                // semicolons. For example, "var $pageID = '42';" gives " 42", and the leading
                // space is kept.
                page_ID = page_ID.Split('=')[1].Replace("'", "").Replace(";", "");
                StringBuilder stringBuilder = new StringBuilder();

                if (itemtype == "f")
                    {
                        stringBuilder.Append("  Update CompositePages   Set PageFooter=@Sourcecode " +
                             "  Where ID=@PageID");
                    }
                    else if (itemtype == "b")
                    {
                        stringBuilder.Append("  Update CompositePages   Set PageContent=@Sourcecode " +
                         "  Where ID=@PageID");
                    }

                    using (SqlCommand updateCommand = new SqlCommand())
                    {

                    
                    // Passing the file text and ID as parameters means their contents never become
                    // part of the SQL string.
                    SqlParameter SourceCode = new SqlParameter();
                    SourceCode.ParameterName = "@Sourcecode";
                    SourceCode.SqlValue = allFileContent;

                    updateCommand.Parameters.Add(SourceCode);

                    SqlParameter PageID = new SqlParameter();
                    PageID.ParameterName = "@PageID";
                    PageID.SqlValue = page_ID;

                    updateCommand.Parameters.Add(PageID);

                     updateCommand.CommandText = stringBuilder.ToString();
                     updateCommand.Connection = connection;
                     updateCommand.ExecuteNonQuery();

                     updateCommand.Dispose();
                     connection.Close();
                     Console.WriteLine("Success...............Updated " );
                    }
                }

        }
            catch (Exception ex)
            {
                // The message is the only output on failure.
                Console.WriteLine(ex.Message);
               
            }

        }
        
    }
}
