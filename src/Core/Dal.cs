using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;

namespace Core
{
    /// <summary>
    /// Data access layer: runs a command on the SQL Server database named by the
    /// "HotelBookingEngine" connection string of the application's configuration file.
    /// </summary>
    public class Dal
    {
        public enum CommandType { Text, StoredProcedure }

        static SqlCommand CreateCommand(Dal.CommandType type, string commandText, List<SqlParameter> paramList)
        {
            SqlCommand command = new SqlCommand(commandText, new SqlConnection(ConfigurationManager.ConnectionStrings["HotelBookingEngine"].ConnectionString));
            command.CommandType = type == CommandType.StoredProcedure ? System.Data.CommandType.StoredProcedure : System.Data.CommandType.Text;
            if (paramList != null) command.Parameters.AddRange(paramList.ToArray());
            return command;
        }

        /// <summary>
        /// Returns every result set of the command, one DataTable each.
        /// </summary>
        public static DataSet GetDatByDataSet(Dal.CommandType type, string commandText, List<SqlParameter> paramList)
        {
            DataSet ds = new DataSet();
            using (SqlCommand command = CreateCommand(type, commandText, paramList))
            using (command.Connection)
            using (SqlDataAdapter adapter = new SqlDataAdapter(command))
            {
                adapter.Fill(ds);
            }
            return ds;
        }

        /// <summary>
        /// Runs the command and returns the number of rows it affected.
        /// </summary>
        public static int ExecuteNonQury(Dal.CommandType type, string commandText, List<SqlParameter> paramList)
        {
            using (SqlCommand command = CreateCommand(type, commandText, paramList))
            using (command.Connection)
            {
                command.Connection.Open();
                return command.ExecuteNonQuery();
            }
        }
    }
}
