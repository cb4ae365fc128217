// #time prints the server's time to the user who asks.
function onCommand(userobj, command, target, args)
{
    if (command == "time")
        print(userobj, "server time: " + new Date().toUTCString());
}
