/*
 * Runs the given SQL on a new connection from clsKetNoi and returns its rows in a DataTable,
 * disposing the connection first.
 */
using System.Data;
using System.Data.SqlClient;

using CauHinhSerVer_version2;

namespace CSharp
{
    public static class DatabaseHelper
    {
        public static DataTable SelectCommand(clsKetNoi ketNoi, string sql)
        {
            DataTable dt = new DataTable();
            using (SqlConnection conn = ketNoi.GetConn())
            {
                SqlDataAdapter da = new SqlDataAdapter(sql, conn);
                da.Fill(dt);
            }
            return dt;
        }
    }
}
