/*
 * Builds a new, unopened SqlConnection from the KetNoi connection string in the application
 * configuration.
 */
using System.Configuration;
using System.Data.SqlClient;

namespace CauHinhSerVer_version2
{
    public class clsKetNoi
    {
        public SqlConnection GetConn()
        {
            return new SqlConnection(ConfigurationManager.ConnectionStrings["KetNoi"].ConnectionString);
        }
    }
}
