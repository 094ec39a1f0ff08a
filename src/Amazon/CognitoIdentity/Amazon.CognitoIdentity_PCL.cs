using Amazon.CognitoIdentity;
using Amazon.Runtime.Internal;

namespace Amazon.CognitoIdentity {
    /// <summary>
    /// Callback for Amazon Cognito Identity asynchronous calls.
    /// </summary>
    /// <typeparam name="TResponse">Inherits from <see cref="Amazon.Runtime.AmazonWebServiceResponse"/>.</typeparam>
    /// <param name="result">The result for the AsyncOptions acting as context.</param>
    public delegate void AmazonCognitoIdentityCallback<TResponse>(AmazonCognitoIdentityResult<TResponse> result)
        where TResponse : Amazon.Runtime.AmazonWebServiceResponse;
}
