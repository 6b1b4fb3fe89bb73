using System.Net;
using Microsoft.Extensions.DependencyInjection;
using PMS.Blazor.Services.Http.Core.Extensions;
using PMS.Blazor.Services.Http.Shared.Interfaces;
using PMS.Shared.Core.Shared.Interfaces;
using Xunit;

namespace PMS.Blazor.Services.Http.Core.Tests
{
    public class Item
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public Item Parent { get; set; }
    }

    public class PMSApiClientTests
    {
        /// <summary>
        /// Both named clients and every scope share this handler. Last holds only the latest
        /// request, so each check reads the call just made.
        /// </summary>
        private readonly RecordingHandler handler = new();
        private readonly ServiceProvider provider;

        /// <summary>
        /// Registers the clients as the front end's start-up does, over the recording handler.
        /// </summary>
        public PMSApiClientTests()
        {
            var services = new ServiceCollection();
            // The trailing slash keeps "Guests" under /api/. Without it, relative URIs would
            // replace the last segment.
            services.AddHttpClient("PMS.ServerAPI", client => client.BaseAddress = new Uri("http://pms.test/api/"))
                .ConfigurePrimaryHttpMessageHandler(() => handler);
            services.AddHttpClient("PMS.ServerAPI.Anonym", client => client.BaseAddress = new Uri("http://pms.test/anonym/"))
                .ConfigurePrimaryHttpMessageHandler(() => handler);
            services.AddMemoryCache();
            services.AddPMSApiClient();
            provider = services.BuildServiceProvider();
        }

        /// <summary>
        /// Without a scope each call opens a new one, so it gets a client with no session headers
        /// set.
        /// </summary>
        private IPMSApiClient Client(IServiceScope scope = null) =>
            (scope ?? provider.CreateScope()).ServiceProvider.GetRequiredService<IPMSApiClient>();

        private string LastUri => handler.Last.Request.RequestUri.PathAndQuery;

        private string Header(string name) =>
            handler.Last.Request.Headers.TryGetValues(name, out var values) ? string.Join("|", values) : null;

        [Fact]
        public async Task EachScopeGetsItsOwnClientAndKeepsItsHeaders()
        {
            using var first = provider.CreateScope();
            using var second = provider.CreateScope();
            // The client is scoped: one instance per scope.
            Assert.Same(Client(first), Client(first));
            Assert.NotSame(Client(first), Client(second));

            Client(first).SetHotelId(Guid.NewGuid());
            await Client(second).GetForAsync<Item>("Guests");

            // Headers set in one scope never reach a client from another.
            Assert.Null(Header("HId"));
        }

        [Fact]
        public async Task SignedInReadsBuildTheQueryAndReturnTheReply()
        {
            // Signed-in replies use PascalCase keys.
            handler.Body = "[{\"Id\":1,\"Name\":\"Anna\"},{\"Id\":2,\"Name\":\"Ben\"}]";
            var guests = await Client().GetAsync<Item>("Guests", "search", skip: 0, take: 20);

            // loadReferences is sent even though it was not passed, and false renders as "False".
            Assert.Equal("/api/Guests/search?loadReferences=False&skip=0&take=20", LastUri);
            Assert.Equal(new[] { "Anna", "Ben" }, guests.Select(g => g.Name));

            handler.Body = "{\"Id\":5,\"Name\":\"Suite\"}";
            var room = await Client().GetByIdAsync<Item>(5, "Rooms", cultureCode: "de");

            Assert.Equal("/api/Rooms/5?cultureCode=de&loadReferences=True", LastUri);
            Assert.Equal("Suite", room.Name);
        }

        [Fact]
        public async Task SignedInWritesSendJsonAndDropReferenceLoops()
        {
            var client = Client();
            var item = new Item { Id = 7, Name = "Anna" };
            // The item refers to itself, and the serializer writes the loop as null instead of
            // throwing.
            item.Parent = item;

            await client.PostAsync<Item>(item, "Guests");
            Assert.Equal(HttpMethod.Post, handler.Last.Request.Method);
            Assert.Equal("/api/Guests", LastUri);
            Assert.Equal("{\"Id\":7,\"Name\":\"Anna\",\"Parent\":null}", handler.Last.Body);

            await client.PutAsync<Item>(7, item, "Guests");
            Assert.Equal(HttpMethod.Put, handler.Last.Request.Method);
            Assert.Equal("/api/Guests/7", LastUri);

            await client.DeleteAsync(7, "Guests");
            Assert.Equal(HttpMethod.Delete, handler.Last.Request.Method);
            Assert.Equal("/api/Guests/7", LastUri);
        }

        [Fact]
        public async Task SessionHeadersGoWithEveryCallAndASecondSetReplacesTheFirst()
        {
            var client = Client();
            var hotelId = Guid.NewGuid();
            var userId = Guid.NewGuid();
            var deviceId = Guid.NewGuid();
            // This value is overwritten below. Header joins repeats with "|", so a kept duplicate
            // would fail the check.
            client.SetHotelId(Guid.NewGuid());
            client.SetHotelId(hotelId);
            client.SetUserId(userId);
            client.SetDeviceId(deviceId);
            client.SetPermissions("Rooms.Read");
            client.SetRequestSource();

            await client.GetForAsync<Item>("Guests");
            // A second call shows the headers outlast the first one.
            await client.GetByIdAsync<Item>(1, "Guests");

            Assert.Equal(hotelId.ToString(), Header("HId"));
            Assert.Equal(userId.ToString(), Header("UId"));
            Assert.Equal(deviceId.ToString(), Header("DId"));
            Assert.Equal("Rooms.Read", Header("P"));
            Assert.Equal("Blazor", Header("RequestSource"));
        }

        [Fact]
        public async Task TimeOutEndsASlowCall()
        {
            var client = Client();
            client.SetTimeOut(TimeSpan.FromMilliseconds(100));
            handler.Delay = TimeSpan.FromSeconds(10);

            // ThrowsAny accepts TaskCanceledException and anything derived from it.
            await Assert.ThrowsAnyAsync<TaskCanceledException>(() => client.GetForAsync<Item>("Guests"));
        }

        [Fact]
        public async Task AnonymousReadsGoThroughTheAnonymousClient()
        {
            var client = provider.CreateScope().ServiceProvider.GetRequiredService<IAnonymPMSApiClient>();
            // Lowercase keys must still bind to Id and Name on the anonymous side.
            handler.Body = "[{\"id\":3,\"name\":\"Single\"}]";

            var rooms = await client.GetAsync<Item>("Rooms", take: 1);

            Assert.Equal("/anonym/Rooms?loadReferences=False&take=1", LastUri);
            Assert.Equal("Single", Assert.Single(rooms).Name);
        }

        [Fact]
        public async Task AnonymousWritesGoThroughTheAnonymousClient()
        {
            var client = provider.CreateScope().ServiceProvider.GetRequiredService<IAnonymPMSApiClient>();

            await client.PostAsync<Item>(new Item { Id = 4, Name = "Anna" }, "Bookings", "request");

            Assert.Equal(HttpMethod.Post, handler.Last.Request.Method);
            Assert.Equal("/anonym/Bookings/request", LastUri);
            Assert.Equal("{\"id\":4,\"name\":\"Anna\",\"parent\":null}", handler.Last.Body);
        }

        [Fact]
        public async Task FailedRepliesGiveANewObjectAndAnEmptyBodyGivesNull()
        {
            var client = Client();
            var errors = new StringWriter();
            var console = Console.Error;
            // Error output is captured here and restored in finally, so later tests write to the
            // real stream.
            Console.SetError(errors);
            try
            {
                handler.Status = HttpStatusCode.InternalServerError;
                handler.Body = "{\"Id\":9,\"Name\":\"Anna\"}";
                // With a 500, the body is ignored: a new Item comes back and nothing is logged.
                var failed = await client.GetByIdAsync<Item>(9, "Guests");
                Assert.NotNull(failed);
                Assert.Null(failed.Name);
                Assert.Empty(errors.ToString());

                handler.Status = HttpStatusCode.OK;
                handler.Body = "<html>not json</html>";
                // An OK reply that is not JSON also gives a new Item, but writes an error line.
                var unreadable = await client.GetByIdAsync<Item>(9, "Guests");
                Assert.NotNull(unreadable);
                Assert.Null(unreadable.Name);
                Assert.StartsWith("ERROR in GetResult: ", errors.ToString());

                handler.Body = "";
                // Only an empty body gives null.
                Assert.Null(await client.GetByIdAsync<Item>(9, "Guests"));
            }
            finally
            {
                Console.SetError(console);
            }
        }
    }
}
