// Stand-in for the AvalancheX framework: sign-in through the host's registered IIdentityFetcher.
using System;
using System.Security.Principal;
using AvalancheX.Data;
using AvalancheX.Services;

namespace AvalancheX.Security
{
    public enum IdentityType { PIN, Login, SessionToken }

    [Serializable]
    public class IdentityParams
    {
        public IdentityType IdentityType { get; set; }
        public string FirstParam { get; set; }
        public string SecondParam { get; set; }
        public int IDBranch { get; set; } = int.MinValue;
        public string IP { get; set; }
        public string HostName { get; set; }
        public string SystemInfo { get; set; }
    }

    [Serializable]
    public class IdentityData
    {
        public bool IsAuthenticated { get; set; }
        public int IDUser { get; set; } = int.MinValue;
        public int IDSession { get; set; } = int.MinValue;
        public int IDOwner { get; set; } = int.MinValue;
        public int IDBranch { get; set; } = int.MinValue;
        public int IDStock { get; set; } = int.MinValue;
        public string UserName { get; set; }
        public ParameterMap CustomData { get; set; } = new ParameterMap();
    }

    public interface IIdentityFetcher
    {
        IdentityData Fetch(IdentityParams identityParams);
    }

    [Serializable]
    public class AvalancheIdentity : IIdentity
    {
        private readonly IdentityData _data;
        public AvalancheIdentity(IdentityData data) { _data = data; }
        public string AuthenticationType => "AvalancheX";
        public bool IsAuthenticated => _data.IsAuthenticated;
        public string Name => _data.UserName;
        public int IDUser => _data.IDUser;
        public int IDSession => _data.IDSession;
        public int IDOwner => _data.IDOwner;
        public int IDBranch => _data.IDBranch;
        public int IDStock => _data.IDStock;
        public ParameterMap CustomData => _data.CustomData;
    }

    [Serializable]
    public class AvalanchePrincipal : IPrincipal
    {
        public AvalanchePrincipal(IdentityData data) { Identity = new AvalancheIdentity(data); }
        public AvalancheIdentity Identity { get; }
        IIdentity IPrincipal.Identity => Identity;
        public bool IsInRole(string role) => false;

        /// <summary>Signs in: asks the registered IIdentityFetcher and sets ApplicationContext.User; true when authenticated.</summary>
        public static bool Login(IdentityParams identityParams)
        {
            var fetcher = ServiceProvider.GetService<IIdentityFetcher>() ?? throw new AvalancheException("No IIdentityFetcher is registered.");
            var data = fetcher.Fetch(identityParams) ?? new IdentityData();
            ApplicationContext.User = new AvalanchePrincipal(data);
            return data.IsAuthenticated;
        }

    }
}
