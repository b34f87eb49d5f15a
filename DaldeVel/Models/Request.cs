/*
 * Wraps the outcome of a call as a status plus either data or an exception. Each Request<T>
 * constructor sets the status from the kind of argument it receives.
 */
using System;
using System.Net.Http;

namespace DaldeVel.Models
{
    public class Request
    {
        public enum Status
        {
            Ok = 1,
            Empy = 2,
            Error = 3,
            NoNetWork = 4
        };

        public Exception Exception { get; set; }
        public Status RequestStatus { get; set; }

        public Request()
        {
            
        }
    }

    public class Request<T>:Request
    {
        public T Dados { get; set; }

        public Request()
        {
            // No argument means no data, so the status is Empy.
            RequestStatus = Status.Empy;
        }

        public Request(T info)
        {
            RequestStatus = Status.Ok;
            this.Dados = info;
        }

        public Request(Exception ex)
        {
            RequestStatus = Status.Error;
            this.Exception = ex;
        }

        /// <summary>
        /// An HTTP response maps to NoNetWork, with its status code name as the exception message,
        /// such as "NotFound" for a 404.
        /// </summary>
        public Request(HttpResponseMessage message)
        {
            RequestStatus = Status.NoNetWork;
            this.Exception = new Exception(message.StatusCode.ToString());
        }
    }
}
