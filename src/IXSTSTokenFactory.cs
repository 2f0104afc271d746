/*
 * Requests a token for an HTTP verb and URL; results arrive through a success callback or a
 * failure callback that takes an int.
 */
using System;

public interface IXSTSTokenFactory {
    void GetToken(string httpVerb, string url, Action<string> onSuccess, Action<int> onFailure);
}
