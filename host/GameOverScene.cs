// Scene placeholder, filled in by its issue.
static class GameOverScene
{
    public static void Build()
    {
        global::Build.Camera(20);
    }
}
