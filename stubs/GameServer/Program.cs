// Plain stand-in for the game's matchmaking server: HTTP status at /, WebSocket queue, pairing and WebRTC relay at /ws/{user}/{cards}/.
using System.Net;
using System.Net.WebSockets;
using System.Security.Cryptography;
using System.Text;

int port = args.Length > 0 ? int.Parse(args[0]) : 5080;

var builder = WebApplication.CreateBuilder();
builder.Logging.ClearProviders();
builder.WebHost.ConfigureKestrel(options => options.Listen(IPAddress.Loopback, port));
var app = builder.Build();
app.UseWebSockets();

var gate = new object();
var queue = new List<Client>();

app.MapGet("/", () =>
{
    int waiting;
    lock (gate)
    {
        waiting = queue.Count;
    }
    return $"Game server stand-in: {waiting} player(s) waiting";
});

app.Map("/ws/{user}/{cards}/", async (HttpContext context, string user, string cards) =>
{
    var client = new Client { name = user, socket = await context.WebSockets.AcceptWebSocketAsync() };
    client.deck = parseDeck(cards);
    if (client.deck == null)
    {
        Console.WriteLine($"player {user} kicked: bad card string");
        await client.send(new byte[] { 5 });
        using var timeout = new CancellationTokenSource(TimeSpan.FromSeconds(5));
        try
        {
            await client.socket.CloseAsync(WebSocketCloseStatus.PolicyViolation, "bad card string", timeout.Token);
        }
        catch (Exception) { }
        return;
    }

    await client.send(new byte[] { 2 });
    Client first = null, second = null;
    lock (gate)
    {
        queue.Add(client);
        Console.WriteLine($"player {user} waiting ({queue.Count} in queue)");
        if (queue.Count >= 2)
        {
            first = queue[0];
            second = queue[1];
            queue.RemoveRange(0, 2);
            first.partner = second;
            second.partner = first;
            Console.WriteLine($"paired {first.name} with {second.name}");
        }
    }
    if (first != null)
    {
        await startSession(first, second);
    }

    try
    {
        byte[] message;
        while ((message = await receive(client.socket)) != null)
        {
            switch (message.Length > 0 ? message[0] : 0)
            {
                case 8:
                case 9:
                case 10:
                    Client partner;
                    lock (gate)
                    {
                        partner = client.partner;
                    }
                    await (partner?.send(message) ?? Task.CompletedTask);
                    break;
                case 11:
                    lock (gate)
                    {
                        if (queue.Remove(client))
                        {
                            Console.WriteLine($"player {user} left the queue");
                        }
                    }
                    break;
            }
        }
        await client.send(null);
    }
    catch (Exception) { }
    lock (gate)
    {
        queue.Remove(client);
        if (client.partner != null && client.partner.partner == client)
        {
            client.partner.partner = null;
        }
        client.partner = null;
    }
    Console.WriteLine($"player {user} left");
});

app.Start();
Console.WriteLine($"listening on http://127.0.0.1:{port} (WebSocket at ws://127.0.0.1:{port}/ws/{{user}}/{{cards}}/)");
app.WaitForShutdown();

// 120 characters: 40 three-digit ids, each 0..39 or 255 (empty slot). Returns the real cards, or null if malformed.
static List<byte> parseDeck(string cards)
{
    if (cards.Length != 120 || !cards.All(char.IsAsciiDigit))
    {
        return null;
    }
    var deck = new List<byte>();
    for (int i = 0; i < 120; i += 3)
    {
        int id = int.Parse(cards.AsSpan(i, 3));
        if (id == 255)
        {
            continue;
        }
        if (id > 39)
        {
            return null;
        }
        deck.Add((byte)id);
    }
    return deck;
}

// Whole message (fragments merged), or null once the client sends a close.
static async Task<byte[]> receive(WebSocket socket)
{
    var buffer = new byte[4096];
    using var ms = new MemoryStream();
    WebSocketReceiveResult result;
    do
    {
        result = await socket.ReceiveAsync(buffer, CancellationToken.None);
        if (result.MessageType == WebSocketMessageType.Close)
        {
            return null;
        }
        ms.Write(buffer, 0, result.Count);
    } while (!result.EndOfMessage);
    return ms.ToArray();
}

// Message [3, priority, session id (16), key bytes (75), hdb (80), partner name] to both players; first has priority 1.
static async Task startSession(Client first, Client second)
{
    var sessionId = RandomNumberGenerator.GetBytes(16);
    var players = new[] { first, second };
    var hdb = new byte[2][];
    var keys = new[] { RandomNumberGenerator.GetBytes(75), RandomNumberGenerator.GetBytes(75) };
    for (int p = 0; p < 2; p++)
    {
        var deck = players[p].deck.ToArray();
        RandomNumberGenerator.Shuffle<byte>(deck);
        byte card(int i) => i < deck.Length ? deck[i] : (byte)255;
        hdb[p] = RandomNumberGenerator.GetBytes(80);
        for (int i = 0; i < 5; i++)
        {
            hdb[p][i] = card(i);
        }
        // Priority 1 (p = 0) draws on turns 1, 3, 5, ...; priority 0 (p = 1) on 2, 4, 6, .... The key for
        // the draw on turn u sits in the other player's key bytes at u + 34 (sent back as getHDB_key(u - 1)).
        for (int k = 0, u = 1 + p; u + 34 < 75; k++, u += 2)
        {
            keys[1 - p][u + 34] = (byte)(hdb[p][u] ^ card(5 + k));
        }
    }
    for (int p = 0; p < 2; p++)
    {
        var name = Encoding.UTF8.GetBytes(players[1 - p].name);
        var message = new byte[1 + 1 + 16 + 75 + 80 + name.Length];
        message[0] = 3;
        message[1] = (byte)(p == 0 ? 1 : 0);
        sessionId.CopyTo(message, 2);
        keys[p].CopyTo(message, 18);
        hdb[p].CopyTo(message, 93);
        name.CopyTo(message, 173);
        await players[p].send(message);
    }
}

class Client
{
    public string name;
    public WebSocket socket;
    public List<byte> deck;
    public Client partner;
    readonly SemaphoreSlim sending = new SemaphoreSlim(1, 1);

    // Sends to one socket never overlap. null answers the client's close; a send to a socket that is gone is
    // dropped (its own receive loop notices and cleans up).
    public async Task send(byte[] message)
    {
        await sending.WaitAsync();
        try
        {
            if (message == null && socket.State == WebSocketState.CloseReceived)
            {
                await socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "", CancellationToken.None);
            }
            else if (message != null && socket.State == WebSocketState.Open)
            {
                await socket.SendAsync(message, WebSocketMessageType.Binary, true, CancellationToken.None);
            }
        }
        catch (Exception) { }
        finally
        {
            sending.Release();
        }
    }
}
