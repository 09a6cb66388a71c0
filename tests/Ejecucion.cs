using Xunit;

// Las pruebas manejan formularios WinForms y una sola base: una a la vez.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
