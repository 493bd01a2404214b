/*
 * Requests the app version from the backend. The endpoint depends on the configured server type,
 * and the version token goes in the x-api-key header. Connection parses the reply into an
 * AppVersionResponse and passes it to the caller's handler.
 */
using System;
using System.Collections.Generic;
using Data.Responses;
using Newtonsoft.Json;
using SyneLix;
using UnityEngine;
using Zenject;

public class AppService : BaseService
{
    [Inject] private ServerConfig _config;
    
    public void GetServerVersion(Action<AppVersionResponse> handler = null, Action onFailure = null)
    {
        var path = _config.ApiUrl + "/core/app_version/";
        // Stage builds its path from ServerUrl with an "api_core" prefix; every other type uses
        // ApiUrl with "core".
        if (_config.ApiType == ServerConfig.Type.Stage)
        {
            path = _config.ServerUrl + "/api_core/app_version/";
        }
        Log.Info(path);
        var headers = new Dictionary<string, string>
        {
            { "x-api-key", _config.VersionToken }
        };
        // A null property name means the body is deserialized as it stands. With showError off,
        // failures reach only onFailure.
        Connection.Call<AppVersionResponse>(null, path,
            null, null, headers,
            requestFailureHandler: onFailure,
            showError: false,
            handler: (response) =>
        {
            handler?.Invoke(response);
        });
    }
}
