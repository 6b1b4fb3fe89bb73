// The front end's start-up part: the two named clients over the back end's base address (the first
// argument), a memory cache and AddPMSApiClient(), then each job once against that back end.
using System.Text.Json;
using Microsoft.Extensions.DependencyInjection;
using PMS.Blazor.Services.Http.Core.Extensions;
using PMS.Blazor.Services.Http.Shared.Interfaces;
using PMS.Shared.Core.Shared.Interfaces;

if (args.Length != 1)
{
    Console.Error.WriteLine("usage: dotnet run --project example -- <base address of the back end>");
    return 1;
}

var backEnd = new Uri(args[0]);
var services = new ServiceCollection();
services.AddHttpClient("PMS.ServerAPI", client => client.BaseAddress = backEnd);
services.AddHttpClient("PMS.ServerAPI.Anonym", client => client.BaseAddress = backEnd);
services.AddMemoryCache();
services.AddPMSApiClient();

using var provider = services.BuildServiceProvider();
using var scope = provider.CreateScope();
void Print(string call, object result) => Console.WriteLine($"{call,-30} {JsonSerializer.Serialize(result)}");

// Signed in: the session headers first, then reads and writes on "Guests".
var api = scope.ServiceProvider.GetRequiredService<IPMSApiClient>();
api.SetTimeOut(TimeSpan.FromSeconds(10));
api.SetHotelId(Guid.NewGuid());
api.SetUserId(Guid.NewGuid());
api.SetDeviceId(Guid.NewGuid());
api.SetPermissions("Guests.Read,Guests.Write");
api.SetRequestSource();

var anna = await api.PostAsync<Guest>(new Guest { Name = "Anna" }, "Guests");
Print("PostAsync", anna);
var ben = await api.PostAsync<Guest>(new Guest { Name = "Ben" }, "Guests", loadReference: true);
Print("PostAsync (loadReference)", ben);
Print("PostForAsync", await api.PostForAsync<Guest>(new[] { new Guest { Name = "Cleo" }, new Guest { Name = "Dan" } }, "Guests"));
Print("GetAsync (skip 1, take 2)", await api.GetAsync<Guest>("Guests", skip: 1, take: 2));
Print("GetAsync (one object)", await api.GetAsync<Guest>("Guests", anna.Id.ToString(), cultureCode: "de"));
Print("GetByIdAsync", await api.GetByIdAsync<Guest>(anna.Id, "Guests"));
anna.Name = "Anna Berg";
Print("PutAsync", await api.PutAsync<Guest>(anna.Id, anna, "Guests"));
await api.DeleteAsync(ben.Id, "Guests");
Print("DeleteAsync, then GetForAsync", await api.GetForAsync<Guest>("Guests"));
Print("PutForAsync", await api.PutForAsync<Guest>(new[] { anna }, "Guests"));

// Anonymous: the same on "Bookings", through "PMS.ServerAPI.Anonym".
var anonym = scope.ServiceProvider.GetRequiredService<IAnonymPMSApiClient>();
var booking = await anonym.PostAsync<Guest>(new Guest { Name = "Booking Eva" }, "Bookings");
Print("anonym PostAsync", booking);
Print("anonym PostForAsync", await anonym.PostForAsync<Guest>(new[] { new Guest { Name = "Booking Finn" } }, "Bookings"));
Print("anonym GetAsync (take 1)", await anonym.GetAsync<Guest>("Bookings", take: 1));
Print("anonym GetByIdAsync", await anonym.GetByIdAsync<Guest>(booking.Id, "Bookings"));
booking.Name = "Booking Eva Berg";
Print("anonym PutAsync", await anonym.PutAsync<Guest>(booking.Id, booking, "Bookings"));
await anonym.DeleteAsync(booking.Id, "Bookings");
var bookings = await anonym.GetForAsync<Guest>("Bookings");
Print("anonym DeleteAsync, GetFor", bookings);
bookings[0].Name = "Booking Finn Kern";
Print("anonym PutForAsync", await anonym.PutForAsync<Guest>(bookings, "Bookings"));

// A read of an id that does not exist: the back end answers 404, and the client gives an empty object.
Print("GetByIdAsync (unknown id)", await api.GetByIdAsync<Guest>(Guid.NewGuid(), "Guests"));
return 0;

public class Guest
{
    public Guid? Id { get; set; }
    public string Name { get; set; }
}
