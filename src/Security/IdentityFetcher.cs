/*
 * Resolves user credentials to an identity through stored procedures. Fetch picks one lookup
 * procedure by identity type (PIN, login and password, or session token) and runs it with IDUser
 * as an output value. If a user was found, it reads any session, owner, branch and stock values
 * the lookup returned, opens a new session when none came back, and then loads the user's owner,
 * branch, stock, full name and debug flag. The first row of that last query yields an
 * authenticated IdentityData; every other path returns a default IdentityData.
 */
using System;
using System.Diagnostics.Contracts;
using AvalancheX;
using AvalancheX.Data;
using AvalancheX.Security;
using AvalancheX.Services;

namespace VELVITO.Library.BELSADEX.Security
{
    public sealed class IdentityFetcher : IIdentityFetcher
    {
        public IdentityData Fetch(IdentityParams identityParams)
        {
            IPersister p = ServiceProvider.GetService<IPersister>();
            string spName = string.Empty;
            // IDUser is added as a typed entry with a null value so that the procedure can fill
            // it; the session token outputs below use the same pattern.
            DataMap map = new DataMap()
            {
                { new DataMapping("IDUser", typeof(int)), null }
            };
            switch (identityParams.IdentityType)
            {
                case IdentityType.PIN:
                    spName = "pUserIdent_PIN";
                    map.Add("PIN", identityParams.FirstParam);
                    break;
                case IdentityType.Login:
                    spName = "pUserIdent_LOGIN";
                    map.Add("Login", identityParams.FirstParam);
                    map.Add("Password", identityParams.SecondParam);
                    break;
                case IdentityType.SessionToken:
                    spName = "pUserIdent_SESSIONTOKEN";
                    map.Add("Token", identityParams.FirstParam);
                    // Only the session token lookup declares these four outputs. For PIN and
                    // Login, the TryGetValue calls below therefore find no key and take their
                    // fallbacks.
                    map.Add(new DataMapping("IDSession", typeof(int)), null);
                    map.Add(new DataMapping("IDOwner", typeof(int)), null);
                    map.Add(new DataMapping("IDBranch", typeof(int)), null);
                    map.Add(new DataMapping("IDStock", typeof(int)), null);

                    break;
                default:
                    throw new NotSupportedException(string.Format("IdentityType {0} is not supported.", identityParams.IdentityType));
            }
            p.Execute(spName, map);
            // If IDUser holds int.MinValue after the lookup, no user matched, and control skips
            // straight to the unauthenticated result.
            if (int.MinValue.Equals(map["IDUser"]) == false)
            {
                int idUser = (int)map["IDUser"];
                int idSession;
                object session;
                if (map.TryGetValue("IDSession", out session))
                {
                    idSession = (int)session;
                }
                else
                {
                    idSession = int.MinValue;
                }
                int idOwner;
                object owner;
                if(map.TryGetValue("IDOwner", out owner))
                {
                    idOwner = (int)owner;
                }
                else
                {
                    idOwner = int.MinValue;
                }

                int idBranch;
                object branch;
                if (map.TryGetValue("IDBranch", out branch))
                {
                    idBranch = (int)branch;
                }
                else
                {
                    // When the lookup returned no branch, the branch given in the parameters is
                    // used instead of int.MinValue.
                    idBranch = identityParams.IDBranch; 
                }

                int idStock;
                object stock;
                if (map.TryGetValue("IDStock", out stock))
                {
                    idStock = (int)stock;
                }
                else
                {
                    idStock = int.MinValue;
                }



                // For PIN and Login, idSession is still int.MinValue at this point. A new session
                // row is then inserted with the caller's IP, host name and system info, and its
                // generated ID is read back.
                if (idSession == int.MinValue)
                {
                    map = new DataMap
                    {
                        { "IDUser", idUser },
                        { "IP", identityParams.IP },
                        { "HostName", identityParams.HostName },
                        { "SystemInfo", identityParams.SystemInfo },
                        { new DataMapping("IDSession", typeof(int)), null }
                    };
                    p.Execute("pSession_I", map);
                    idSession = (int)map["IDSession"];
                }

                map = new DataMap
                {
                    { "IDUser", idUser },
                    { "IDOwner", idOwner },
                    { "IDBranch", idBranch },
                    { "IDStock", idStock }
                };

                // The mappings name the columns read from each returned row, while the new map
                // carries the lookup values.
                DataMap[] users = p.Fetch("pUserLogin_S"
                                    , new DataMapping[] { 
                                        new DataMapping("IDOwner", typeof(int)),
                                        new DataMapping("IDBranch", typeof(int)),
                                        new DataMapping("IDStock", typeof(int)),
                                        new DataMapping("UserFull", typeof(string)),
                                        new DataMapping("Debug", typeof(bool))
                                    }
                                    , map);
                // Only the first row is used. An empty result falls through to the default
                // identity even though IDUser was found. Debug is passed along in CustomData.
                if (users.Length > 0)
                {
                    DataMap user = users[0];
                    return new IdentityData()
                    {
                        IsAuthenticated = true,
                        IDUser = idUser,
                        IDSession = idSession,
                        IDOwner = (int)user["IDOwner"],
                        IDBranch = (int)user["IDBranch"],
                        IDStock = (int)user["IDStock"],
                        UserName = (string)user["UserFull"],
                        CustomData = new ParameterMap(1) {
                            { "Debug", (bool)user["Debug"] }
                        }
                    };
                }
            }
            return new IdentityData();
        }
    }
}
