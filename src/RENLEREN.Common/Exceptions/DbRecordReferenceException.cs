/*
 * Exception for record reference errors that carries only an optional message and adds no data of
 * its own.
 */
using System.Data.SqlClient;
using System;


namespace RENLEREN.Common.Exceptions
{
    public class DbRecordReferenceException : Exception
    {

        public DbRecordReferenceException() { }
        public DbRecordReferenceException(string message) : base(message) { }

    }

}
