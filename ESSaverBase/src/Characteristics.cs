/*
 * Keeps per-CPU rows in the tblCharacteristics table of the SQLite file essaver.sqlite, which lies
 * in the folder of the settings singleton's DatabaseLocation. Three methods each open their own
 * connection and run parameterised commands. They log any exception through ErrorLogger instead of
 * rethrowing, and close the connection in finally. Each reports by boolean: whether a CPU has
 * rows, whether a delimited string of records was inserted, and whether a delete by CPU name ran.
 * Deleting a CPU's rows and then inserting new ones replaces its stored set.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Data.SQLite;
using System.Data;
using ErrorLogger;

namespace ESSaverBase
{
    [Description ("Handles everything that has to do with the power<>usage relations for CPU, Memory and Graphics")]
    public class Characteristics
    {
        /// <summary>
        /// Shared settings instance; only its DatabaseLocation is read here, to place the database
        /// file.
        /// </summary>
        public ESSaverSingleton EssaverIniFile;
        public Characteristics()
        {
            EssaverIniFile = ESSaverSingleton.Instance;
        }

        public bool InitCPUCharacteristics()
        {
            return false;
        }

        /// <summary>
        /// CheckCharacteristics(cm.GetCPUName().Trim()
        /// </summary>
        /// <param name="cpuName"></param>
        /// <returns></returns>
        public bool CheckCharacteristics(String cpuName)
        {
            var result = false;
            var myConnection = new SQLiteConnection();
            try {
                // Takes only the directory part of DatabaseLocation and joins the fixed name
                // essaver.sqlite, so the methods here and those in Usages that open a database all
                // use the same file.
                var datastore = Path.Combine(Path.GetDirectoryName(EssaverIniFile.DatabaseLocation), "essaver.sqlite");
                myConnection.ConnectionString = "Data Source=" + datastore + ";New=True;Compress=True;Synchronous=Off";
                myConnection.Open();

                var myCommand = myConnection.CreateCommand();
                myCommand.CommandText = "select count(*) from tblCharacteristics where CPUName = @cpuName ";
                myCommand.CommandType = CommandType.Text;
                // The name is trimmed before matching, the same way GetCharacteristics trims it
                // when inserting. A null cpuName throws here and the method returns false.
                myCommand.Parameters.AddWithValue ("@cpuName", cpuName.Trim());
                var count = Convert.ToInt16 (myCommand.ExecuteScalar());
                myCommand.Dispose();

                // Any positive count gives true, so a CPU stored with several rows counts as
                // present.
                result = (count > 0);

            } catch (System.Data.SQLite.SQLiteException sqlex) {
                var logger = new ErrorLogger.ErrorLogger ();
                // Exceptions are logged, not rethrown, so to callers a database failure looks the
                // same as a CPU with no rows.
                logger.WriteToErrorLog (sqlex.Message, sqlex.StackTrace, sqlex.InnerException + "sqlite checkcharacteristics");
            } catch (Exception ex) {
                var logger = new ErrorLogger.ErrorLogger ();
                logger.WriteToErrorLog (ex.Message, ex.StackTrace, ex.InnerException + "sqlite checkcharacteristics");
            } finally {
                // Runs on success and on failure, so the file handle is released either way.
                myConnection.Close();
            }
            return result;
        }

        public bool GetCharacteristics(string cpuname, string dataString)
        {
            var result = false; //is merely to check that the code has run satisfactorily
            var myConnection = new SQLiteConnection();
            try {

                var datastore = Path.Combine(Path.GetDirectoryName(EssaverIniFile.DatabaseLocation), "essaver.sqlite");
                myConnection.ConnectionString = "Data Source=" + datastore + ";New=True;Compress=True;Synchronous=Off";
                myConnection.Open();
                var sqL = string.Empty;

                //data er uitsplitsen in meerdere array's
                var insertDatasets = dataString.Split ('@');

                // Records are separated by '@' and fields by '|'. The loop stops before the last
                // segment, so the input is expected to end with '@'. For example,
                // "10|5|40@20|50|60@" splits into three parts and inserts two rows; without the
                // trailing '@' the last record is skipped. An empty string inserts nothing and
                // still returns true.
                for (var teller = 0; teller < insertDatasets.Count() - 1; teller++) {
                    var dataSets = insertDatasets [teller];
                    var dataSet  = dataSets.Split ('|');
                    sqL = "insert into tblCharacteristics(cpuname, cpuwatt, cpuusage, watt) Values(@cpuname, @cpuwatt, @cpuusage, @watt )";
                    var myCommand = myConnection.CreateCommand();
                    myCommand.CommandText = sqL;
                    myCommand.CommandType = CommandType.Text;
                    myCommand.Parameters.AddWithValue ("@cpuname", cpuname.Trim());
                    myCommand.Parameters.AddWithValue ("@cpuwatt", dataSet[0]);
                    // Fields are passed as strings in the order cpuwatt, cpuusage, watt. A segment
                    // with fewer than three fields throws and the method returns false. Rows
                    // inserted before that segment stay in place, since no transaction wraps the
                    // loop.
                    myCommand.Parameters.AddWithValue ("@cpuusage", dataSet[1]);
                    myCommand.Parameters.AddWithValue ("@watt", dataSet[2]);
                    myCommand.ExecuteNonQuery();
                    myCommand.Dispose();

                }
                // Set only after every record has been inserted.
                result = true;

            } catch (SQLiteException sqlex) {
                var logger = new ErrorLogger.ErrorLogger ();
                logger.WriteToErrorLog (sqlex.Message, sqlex.StackTrace, sqlex.InnerException + "sqlite GetCharacteristics");
            } catch (Exception ex) {
                var logger = new ErrorLogger.ErrorLogger ();
                logger.WriteToErrorLog (ex.Message, ex.StackTrace, ex.InnerException + "sqlite GetCharacteristics");
                result = false;
            } finally {
                myConnection.Close();
            }

            return result;
        }


        public bool DeleteOldCharacteristics(string cpuname)
        {
            var result = false; //is merely to check that the code has run satisfactorily
            var myConnection = new SQLiteConnection();

            try {
                var datastore = Path.Combine(Path.GetDirectoryName(EssaverIniFile.DatabaseLocation), "essaver.sqlite");
                myConnection.ConnectionString = "Data Source=" + datastore + ";New=True;Compress=True;Synchronous=Off";
                myConnection.Open();
                var sqL = "delete from tblCharacteristics where cpuname = @cpuname";
                var myCommand = myConnection.CreateCommand();
                myCommand.CommandText = sqL;
                myCommand.CommandType = CommandType.Text;
                // A null name becomes an empty string. The name is matched as given, not trimmed,
                // while GetCharacteristics stores names trimmed.
                myCommand.Parameters.AddWithValue ("@cpuname", cpuname ?? string.Empty);
                myCommand.ExecuteNonQuery();
                myCommand.Dispose();
                // True even when no row matched; it only reports that the delete ran without an
                // exception.
                result = true;

            } catch (SQLiteException sqlex) {
                var logger = new ErrorLogger.ErrorLogger ();
                logger.WriteToErrorLog (sqlex.Message, sqlex.StackTrace, sqlex.InnerException + "sqlite delete old cpu data");
            } catch (Exception ex) {
                var logger = new ErrorLogger.ErrorLogger ();
                logger.WriteToErrorLog (ex.Message, ex.StackTrace, ex.InnerException + "sqlite delete old cpu data");
                result = false;
            } finally {
                myConnection.Close();
            }
            return result;
        }
    }
}
