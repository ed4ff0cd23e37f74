namespace RENLEREN.Common.DAL.ComandoSql
{
}
