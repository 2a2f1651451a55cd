// Scene placeholder, filled in by its issue.
static class GameScene
{
    public static void Build()
    {
        global::Build.Camera(20);
    }
}
