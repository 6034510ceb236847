using System;

namespace EvveTra.Studio.Services
{
    /// <summary>
    /// A cloud service answered 401: the signed-in user's token is not (or no longer) accepted.
    /// </summary>
    public class UnAuthorizedHttpResponseException : Exception
    {
        public UnAuthorizedHttpResponseException() : base("The cloud service did not accept the signed-in user (401 Unauthorized).")
        {
        }
    }
}
