// Scene placeholder, filled in by its issue.
static class QueueScene
{
    public static void Build()
    {
        global::Build.Camera(20);
    }
}
