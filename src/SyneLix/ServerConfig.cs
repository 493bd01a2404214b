/*
 * Inspector-edited asset that holds a URL and a version token for each of three environments.
 * _type selects which pair ServerUrl and VersionToken return. ApiUrl adds an API path to the
 * selected URL, and that path differs for Stage.
 */
using UnityEngine;

namespace SyneLix
{
    [CreateAssetMenu(menuName = "DalmeVan/Configs/ServerConfig")]
    public class ServerConfig : ScriptableObject
    {
        [SerializeField] private string _localUrl;
        [SerializeField] private string _stageUrl;
        [SerializeField] private string _productionUrl;
        [SerializeField] private string _localVersionToken;
        [SerializeField] private string _stageVersionToken;
        [SerializeField] private string _productionVersionToken;

        [SerializeField] private Type _type;

        public string ServerUrl
        {
            get
            {
                switch (_type)
                {
                    case Type.Local:
                        return _localUrl;
                    case Type.Stage:
                        return _stageUrl;
                    case Type.Production:
                        return _productionUrl;
                    // Reached only by values outside the three named members, such as a cast
                    // integer, which fall back to local.
                    default:
                        return _localUrl;
                }
            }
        }

        public string VersionToken
        {
            get
            {
                switch (_type)
                {
                    case Type.Local:
                        return _localVersionToken;
                    case Type.Stage:
                        return _stageVersionToken;
                    case Type.Production:
                        return _productionVersionToken;
                    default:
                        return _localVersionToken;
                }
            }
        }

        public Type ApiType => _type;
        /// <summary>
        /// With Stage selected this gives the stage URL plus "api"; other types append "api/v1.0".
        /// No separator is inserted, so a stored URL needs its own trailing slash.
        /// </summary>
        public string ApiUrl => ServerUrl + (_type == Type.Stage ? "api" : "api/v1.0");
        
        public enum Type
        {
            Local,
            Stage,
            Production
        }
    }
}
