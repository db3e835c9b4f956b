/*
 * Loads a translation table once from an XML file next to the executable and looks up UI strings
 * by numeric ID, falling back to a default the caller supplies. The static constructor fills the
 * shared DataSet before any lookup. The shared curLangIndex picks the language column, and other
 * code such as the speech helper reads it as well. A private helper scans source files for
 * GetTextById calls and writes the rows whose IDs are used to a CSV file.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Text;

namespace MeldaRa
{
    public static class Translations
    {
        /// <summary>
        /// Stays without tables when the XML file is absent, which makes every GetTextById call
        /// return its default.
        /// </summary>
        public static DataSet ds;
        public static int curLangIndex = 0;

        static Translations()
        {
            ds = new DataSet();

            // GetDirectoryName drops the trailing separator of the base directory, so a separator
            // is added back before the file name.
            string path = Path.GetDirectoryName(System.AppDomain.CurrentDomain.BaseDirectory) + "\\MelraRenEmulator_Translations.xml";

            if (File.Exists(path))
            {
                ds.ReadXml(path);
            }
        }

        //function for creating translation table
        static private void SaveDataSetToCSV()
        {
            try
            {
                string root_folder="D:\\SVN\\MelraRenEmulator17\\MeldaRa";
                string pattern = "*.cs";
                DirectoryInfo d = new DirectoryInfo(root_folder);
                FileInfo[] Files = d.GetFiles(pattern, SearchOption.TopDirectoryOnly);

                List<int> ids_list = new List<int>();

                foreach (FileInfo file in Files)
                {
                    if (!file.Name.Equals("translations.cs", StringComparison.OrdinalIgnoreCase))
                    {
                        GetUsedIdsFromFile(root_folder + "\\"+file.Name, ref ids_list);
                    }    
                }
                ids_list.Sort();

                StringBuilder sb = new StringBuilder();

                foreach (DataTable dt in ds.Tables)
                {
                    foreach (DataRow row in dt.Rows)
                    {
                        int i = 0;
                        foreach (var item in row.ItemArray)
                        {
                            // The first item is the ID. A row with an empty ID, or with an ID not
                            // found in any scanned file, is cut off at once and none of its values
                            // are written.
                            if(i==0 && (item.ToString()=="" || !ids_list.Contains(Convert.ToInt32( item) ) ) )
                            {                                   
                                break;
                            }

                            i++;
                            // Newlines and commas inside a value become marker strings, so each
                            // row stays on one CSV line with a fixed column count.
                            sb.Append(item.ToString().Replace("\n", "###").Replace(",", "@@@") + ",");
                        }
                        if (sb.Length > 0)
                        {
                            // Turns the row's trailing comma into a line break. After a skipped
                            // row the last character is already a line break, so nothing changes.
                            sb.Replace(",", Environment.NewLine, sb.Length - 1, 1);
                        }

                    }
                }

                File.WriteAllText("d:\\MeldaRa_Translations.csv", sb.ToString(), Encoding.UTF8);
            }
            catch (Exception e)
            {
                Console.WriteLine("Error while writing content to csv file. \nException details: {0}", e.ToString());
            }
        }

        //function which search for the words with the pattern "Translations.GetTextById(ID,""""
        static private List<int> GetUsedIdsFromFile(string path, ref List<int> lst)
        {
            foreach (string line in File.ReadLines(path))
            {
                int n1 = line.IndexOf("Translations.GetTextById(");
                if (n1 > -1)
                {
                    // 25 is the length of the searched text, so the substring starts at the first
                    // argument. The ID is read up to the next comma, so GetTextById(84, "Gain")
                    // gives 84.
                    n1 += 25;
                    string temp = line.Substring(n1);
                    int n2 = temp.IndexOf(",");
                    int id = Convert.ToInt32(temp.Substring(0,n2).Trim());
                    // Only positive IDs are kept, and each is kept once.
                    if(id>0 && (!lst.Contains(id)))
                        lst.Add(id);
                }
            }
            return lst;
        }

        public static string GetTextById(int id, string default_str)
        {
            // The ID is matched as a quoted string inside the DataTable filter expression.
            string selectQuery = "ID = '" + id.ToString() + "'";
            if (ds.Tables.Count == 0)
                return default_str;
            DataRow[] rows = ds.Tables[0].Select(selectQuery);
            if (rows.Length == 0)
                return default_str;
            // Column 0 holds the ID, so language n sits in column n+1. With curLangIndex 2 the
            // text comes from column 3.
            return rows[0][curLangIndex+1].ToString();
        }
    }
}
