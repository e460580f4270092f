// Scene "listhost" (6): the server-list host, a server browser that hosts the public list (autoHost) on this
// machine and shows the names servers register.
public static partial class Scenes
{
    static void ListHost()
    {
        ServerBrowser sb = Add<ServerBrowser>("Server List Host");
        sb.autoHost = true;
        sb.nameList = Label("Server Names", sb.transform).gameObject;
    }
}
