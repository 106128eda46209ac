/*
 * Exercises price lookup against a live database that Db sets up per signed-in user. NewItem and
 * NewPrice insert the rows each case needs, giving every price its own price list. The cases check
 * that item lists map to VOIS codes, that a branch's search scope ranks the branch before its
 * owner, and which value the core search picks for each (item, role) pair. They also check when
 * PriceSearchProvider answers from VOIS flow rows and when it falls back to the core search. The
 * provider case registers a provider in ServiceProvider and resets it to null afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AvalancheX.Caching;
using AvalancheX.Services;
using VELVITO.Library.BELSADEX.PriceList;
using VELVITO.Library.PriceList;
using Xunit;

namespace ContactLibraryGPD.Tests
{
    public class PriceSearchTests
    {
        /// <summary>A new item (Object and Item rows); returns IDItem.</summary>
        internal static int NewItem(string name, int idUnit = 1, int idObjectType = 2001, bool vois = false)
        {
            int id = Db.Exec("INSERT INTO Object (IDObjectType) VALUES (@t)", new { t = idObjectType });
            Db.Scalar("INSERT INTO Item (IDItem, IDObjectType, Code, Name, IDUnit) VALUES (@id, @t, @code, @name, @idUnit)",
                new { id, t = idObjectType, code = "C" + id, name, idUnit });
            if (vois) Db.Scalar("INSERT INTO ItemVOIS (IDItem, VOISIDItem) VALUES (@id, @id)", new { id });
            return id;
        }

        /// <summary>A price of the value type (1 list/200, 2 purchase/300, 3 partner/100, 4 minimum/400) in a new price list of the contact.</summary>
        internal static int NewPrice(int idContact, int idItem, int idValueType, decimal value, int idUnit = 1, int? role = null, int? roleContact = null, decimal? reward = null, int idType = 1)
        {
            // ValidFrom is yesterday, so the price is already in force today, and a separate list
            // per price lets owner and branch prices coexist. role and roleContact bind the list
            // to a contact role; the detail ID is returned.
            int pl = Db.Exec("INSERT INTO PriceList (IDPriceListType, IDContact, ValidFrom, IDPriceListContactRole, IDContactRole) VALUES (@idType, @idContact, CURDATE() - INTERVAL 1 DAY, @role, @roleContact)",
                new { idType, idContact, role, roleContact });
            return Db.Exec("INSERT INTO PriceListValueDetail (IDPriceList, IDItem, IDUnit, IDPriceListValueType, Value, Reward) VALUES (@pl, @idItem, @idUnit, @idValueType, @value, @reward)",
                new { pl, idItem, idUnit, idValueType, value, reward });
        }

        [Fact]
        public void ItemsMapToVOISWithAndWithoutContact()
        {
            var u = Db.SignInNew();
            // a and b get VOIS codes with units 1 and 2; c has no ItemVOIS row.
            int a = NewItem("A", 1, vois: true), b = NewItem("B", 2, vois: true), c = NewItem("C");
            int partner = Db.NewContact(1003, "Partner", u.IDOwner);
            Db.Scalar("INSERT INTO ContactVOIS (IDContact, VOISIDContact) VALUES (@partner, '77')", new { partner });

            // c is missing from the result because it has no VOIS code, and the partner's VOIS
            // code '77' is carried on the list itself.
            var list = PriceSearchIDItemIDUnitVOISCollection.Get(new[] { a, b, c }, partner);
            Assert.Equal(new[] { (a, 1, a.ToString()), (b, 2, b.ToString()) }, list.Select(p => (p.IDItem, p.IDUnit, p.VOISIDItem)).OrderBy(p => p.IDItem));
            Assert.Equal((partner, "77"), (list.IDContact, list.VOISIDContact));

            // With int.MinValue in place of a contact, the items still map, but the list holds no
            // contact VOIS code.
            list = PriceSearchIDItemIDUnitVOISCollection.Get(new[] { a, c }, int.MinValue);
            Assert.Equal(new[] { a }, list.Select(p => p.IDItem));
            Assert.Equal((int.MinValue, (string)null), (list.IDContact, list.VOISIDContact));
        }

        [Fact]
        public void CoreSearchTakesTheBranchPriceBeforeTheOwnersAndKeepsContactRoles()
        {
            var u = Db.SignInNew();
            int a = NewItem("A"), b = NewItem("B"), supplier = Db.NewContact(1001, "Supplier");
            NewPrice(u.IDOwner, a, 1, 100m);
            // Owner and branch both give a a list price (type 1, role 200). The branch's 90 wins
            // because the scope ranks the branch with weight 1 ahead of the owner with weight 2.
            NewPrice(u.IDBranch, a, 1, 90m);
            NewPrice(u.IDOwner, b, 1, 50m);
            NewPrice(u.IDOwner, b, 2, 30m);
            // b gets two purchase prices: a plain 30 and a 25 bound to contact role 30 of the
            // supplier.
            NewPrice(u.IDOwner, b, 2, 25m, role: 30, roleContact: supplier);

            var scope = PriceSearch.SearchScopeForContact(new List<int> { u.IDBranch }).First().Value;
            Assert.Equal(new[] { (u.IDBranch, 1), (u.IDOwner, 2) }, scope.Select(s => (s.IDContact, s.ContactWeight)));

            // Without contact roles the role-bound 25 is not chosen. Tracing the calls: a/200
            // gives the branch's 90, b/200 gives 50, and b/300 gives the plain 30.
            var prices = PriceSearch.SearchActualNettoByRole(new List<Tuple<int, int>> { Tuple.Create(a, 200), Tuple.Create(b, 200), Tuple.Create(b, 300) }, scope, null, 0, int.MinValue, int.MinValue, int.MinValue);
            Assert.Equal(90m, prices[Tuple.Create(a, 200)].Value);
            Assert.Equal(50m, prices[Tuple.Create(b, 200)].Value);
            Assert.Equal(30m, prices[Tuple.Create(b, 300)].Value);

            var roles = PriceSearch.SearchContactRoleCollection(supplier, int.MinValue);
            // Once the supplier's roles are passed, the role-bound 25 wins for b/300.
            prices = PriceSearch.SearchActualNettoByRole(new List<Tuple<int, int>> { Tuple.Create(b, 300) }, scope, roles, 0, int.MinValue, int.MinValue, int.MinValue);
            Assert.Equal(25m, prices.Single().Value.Value);
            // Passing 30 as the fourth argument, the same number as the price list's role, brings
            // back the plain 30.
            prices = PriceSearch.SearchActualNettoByRole(new List<Tuple<int, int>> { Tuple.Create(b, 300) }, scope, roles, 30, int.MinValue, int.MinValue, int.MinValue);
            Assert.Equal(30m, prices.Single().Value.Value);
        }
    

        /// <summary>
        /// Pairs each item with one role and searches at the current time, with item type 10 and
        /// zone 10 unless overridden. The fixed 0 and int.MinValue arguments are passed as they
        /// stand.
        /// </summary>
        private static Dictionary<Tuple<int, int>, PriceSearchValueRole> Search(PriceSearchScopeCollection scope, IEnumerable<int> items, int role, int itemType = 10, int zone = 10,
            List<int> typeDenied = null, Dictionary<int, decimal> scopeParams = null, int partner = int.MinValue, PriceSearchContactRoleCollection roles = null, int currency = int.MinValue)
            => new PriceSearchProvider().SearchByRole(PriceSearchValueRoleParamCollection.Get(items.Select(i => Tuple.Create(i, role)).ToList()), DateTime.Now, itemType, zone, scope,
                roles, 0, typeDenied, scopeParams, partner, int.MinValue, currency);

        [Fact]
        public void ProviderTakesVOISPricesAndFallsBackToTheCoreSearch()
        {
            var u = Db.SignInNew();
            // The finally clause registers null again, so later cases do not find this provider.
            ServiceProvider.Register<IPriceSearchProvider>(new PriceSearchProvider());
            try { SearchThroughTheProvider(u.IDOwner, u.IDBranch); }
            finally { ServiceProvider.Register((IPriceSearchProvider)null); }
        }

        private static void SearchThroughTheProvider(int idOwner, int idBranch)
        {
            var u = (IDOwner: idOwner, IDBranch: idBranch);
            // Gives the branch anonymous VOIS partner 900 and stock code S1. Removing the cached
            // dial makes the search read this new row.
            Db.Scalar("INSERT INTO ContactBranchInfo (IDBranch, IDAnonymousVOIS, StockCode) VALUES (@b, 900, 'S1')", new { b = u.IDBranch });
            DialCache.RemoveDial("ContactBranchInfoDialGPDX");
            int a = NewItem("A", vois: true), b = NewItem("B", vois: true), c = NewItem("C");
            int flow = Db.Exec("INSERT INTO VECTPriceList (IDItem, IDContactPartner, CurrencyCode, Type, StockCode, PricePartner, ListPrice) VALUES (@a, 900, 'CZK', 1, 'S1', 80, 120)", new { a }, "VOIS");
            // Adds a type-306 row of 70 for role 400 and an "EURNAK" row of 3 that the partner
            // search in currency 2 returns.
            Db.Scalar("INSERT INTO VECTPriceList (IDItem, CurrencyCode, Type, PricePartner, ListPrice) VALUES (@a, 'CZK', 306, 70, 120), (@a, 'EURNAK', 2, 3, 5)", new { a }, "VOIS");
            // Owner prices: list prices for a, b and c, minimum prices for b and c, and a partner
            // price of 90 for a.
            foreach (var (item, type, value) in new[] { (a, 1, 100m), (b, 1, 50m), (c, 1, 40m), (b, 4, 45m), (c, 4, 35m), (a, 3, 90m) })
                NewPrice(u.IDOwner, item, type, value);
            NewPrice(u.IDBranch, c, 1, 38m);
            var scope = PriceSearch.SearchScopeForContact(u.IDBranch);

            // Trace for role 200: a comes from the VOIS row (80), b has a VOIS code but no flow
            // row and gets the core 50, and c has no VOIS code and gets the branch's 38.
            var prices = Search(scope, new[] { a, b, c }, 200);
            var va = prices[Tuple.Create(a, 200)];
            Assert.Equal((80m, 120m, -flow, 1), (va.Value, va.ListPrice, va.IDPriceListValueDetail, va.IDCurrency));
            Assert.Equal((50m, 38m), (prices[Tuple.Create(b, 200)].Value, prices[Tuple.Create(c, 200)].Value));
            // A scope parameter of 0 for the owner makes c resolve to the owner's 40 instead of
            // the branch's 38.
            Assert.Equal(40m, Search(scope, new[] { c }, 200, scopeParams: new Dictionary<int, decimal> { { u.IDOwner, 0m } }).Single().Value.Value);

            // Role 400 keeps to VOIS; other item types, zones or denied types go to the core search.
            Assert.Equal(new[] { 70m }, Search(scope, new[] { a, b, c }, 400).Values.Select(v => v.Value));
            Assert.Empty(Search(scope, new[] { a }, 200, zone: 20));
            // An empty, non-null denied-type list sends a to the core search, which returns the
            // owner's list price of 100 instead of the VOIS 80.
            Assert.Equal(100m, Search(scope, new[] { a }, 200, typeDenied: new List<int>()).Single().Value.Value);

            // Partner prices: the partner of contact role 20 with a VOIS code, in EUR as "EURNAK".
            int partner = Db.NewContact(1003, "Partner", u.IDOwner);
            // The partner's VOIS code is 900, the partner number of the branch's flow row.
            Db.Scalar("INSERT INTO ContactVOIS (IDContact, VOISIDContact) VALUES (@partner, '900')", new { partner });
            var roles = PriceSearchContactRoleCollection.New(Tuple.Create(20, partner));
            // Searching role 100 with role 20 bound to this partner and currency 2 returns the
            // EURNAK row, with price list type 2 and currency 2.
            var vp = Search(scope, new[] { a }, 100, roles: roles, currency: 2).Single().Value;
            Assert.Equal((3m, 2, 2), (vp.Value, vp.IDPriceListType, vp.IDCurrency));
            int other = Db.NewContact(1003, "No VOIS code", u.IDOwner);
            // A role-20 contact without a VOIS code falls back to the owner's core partner price
            // of 90.
            Assert.Equal(90m, Search(scope, new[] { a }, 100, roles: PriceSearchContactRoleCollection.New(Tuple.Create(20, other))).Single().Value.Value);
        }
    }
}
