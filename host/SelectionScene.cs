// Scene placeholder, filled in by its issue.
static class SelectionScene
{
    public static void Build()
    {
        global::Build.Camera(20);
    }
}
