namespace System.Data.SqlClient { }
