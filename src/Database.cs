/*
 * Stores historical device values in a per-instance SQLite file under Data/ImperiHome/. On first
 * use, Init creates the folder, the file and the single dev_histo_data table, then opens one
 * connection kept in m_con. WriteDevHistoData and ReadDevHistoData use that connection, so Init
 * must run before them, and Shut closes it. Every method catches and logs its exceptions instead
 * of throwing.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Globalization;
using System.IO;
using HomeSeerAPI;

namespace HSPI_ImperiHome
{
    class Database
    {
        private const string DB_PATH = "Data/ImperiHome/";
        private SQLiteConnection m_con;

        /// <summary>
        /// Example: with no instance the name is "imperihome.db"; otherwise the instance name is
        /// passed through Util.RemoveNonAlphanum and appended after an underscore.
        /// </summary>
        private string DBFileName
        {
            get
            {
                string name = "imperihome";
                if (!string.IsNullOrEmpty(ImperiHomeApp.GetInstance().Instance))
                {
                    name += "_" + Util.RemoveNonAlphanum(ImperiHomeApp.GetInstance().Instance);
                }
                name += ".db";
                return name;
            }
        }

        private string DBFilePath
        {
            get
            {
                return DB_PATH + DBFileName;
            }
        }

        public void Init()
        {
            try
            {
                bool isNewDB = false;

                // db doesn't exist: create it
                if (!File.Exists(DBFilePath))
                {
                    Directory.CreateDirectory(DB_PATH);
                    SQLiteConnection.CreateFile(DBFilePath);
                    isNewDB = true;
                }

                m_con = new SQLiteConnection("Data Source=" + DBFilePath + ";Version=3;");
                m_con.Open();

                // first db init, create SQL tables
                if (isNewDB)
                {
                    // The table is created only when the file was just created, so an existing
                    // file that lacks the table is not changed here.
                    new SQLiteCommand("CREATE TABLE dev_histo_data (dvref INTEGER, date INTEGER, value REAL)", m_con).ExecuteNonQuery();
                }
            }
            catch (Exception e)
            {
                Logger.LogError(e.Message);
                Logger.LogDebug("Stack: " + e.StackTrace);
            }
        }

        public void Shut()
        {
            try
            {
                if (m_con != null && m_con.State == System.Data.ConnectionState.Open)
                {
                    m_con.Close();
                }
            }
            catch (Exception e)
            {
                Logger.LogError(e.Message);
                Logger.LogDebug("Stack: " + e.StackTrace);
            }
        }

        public void WriteDevHistoData(int dvRef, long date, double value)
        {
            try
            {
                string sql = "INSERT INTO dev_histo_data (dvref, date, value) VALUES (@dvref, @date, @value)";
                // The value is logged with the invariant culture, so it prints with a dot as the
                // decimal separator.
                Logger.LogTrace("SQL:" + sql + string.Format(" [{0}, {1}, {2}]", dvRef, date, value.ToString(CultureInfo.InvariantCulture)));
                using SQLiteCommand command = new SQLiteCommand(sql, m_con);
                command.Parameters.AddWithValue("@dvref", dvRef);
                command.Parameters.AddWithValue("@date", date);
                command.Parameters.AddWithValue("@value", value);
                command.ExecuteNonQuery();
            }
            catch (Exception exception)
            {
                Logger.LogError(exception.Message);
                Logger.LogDebug(exception.StackTrace);
            }
        }

        /// <summary>
        /// Returns the rows for one device whose date lies between startDate and endDate inclusive,
        /// oldest first; on error it returns whatever was read before the failure, possibly
        /// nothing.
        /// </summary>
        public List<ISSHistoDataObject> ReadDevHistoData(int dvRef, long startDate, long endDate)
        {
            List<ISSHistoDataObject> res = new List<ISSHistoDataObject>();

            try
            {
                string sql = "SELECT * FROM dev_histo_data WHERE dvRef==@dvref AND date>=@startdate AND date<=@enddate ORDER BY date ASC";
                Logger.LogTrace("SQL:" + sql + string.Format(" [{0}, {1}, {2}]", dvRef, startDate, endDate));
                using SQLiteCommand command = new SQLiteCommand(sql, m_con);
                command.Parameters.AddWithValue("@dvref", dvRef);
                command.Parameters.AddWithValue("@startdate", startDate);
                command.Parameters.AddWithValue("@enddate", endDate);
                using SQLiteDataReader reader = command.ExecuteReader();
                while (reader.Read())
                {
                    // The casts expect SQLite to return the INTEGER date column as long and the
                    // REAL value column as double.
                    res.Add(new ISSHistoDataObject() { date = (long)reader["date"], value = (double)reader["value"] });
                }
            }
            catch (Exception exception)
            {
                Logger.LogError(exception.Message);
                Logger.LogDebug(exception.StackTrace);
            }

            return res;
        }
    }
}
