// Greets each user who joins with the text of its data file "greeting".
function onJoin(userobj)
{
    print(userobj, File.load("greeting") + ", " + userobj.name);
}
