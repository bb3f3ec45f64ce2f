namespace Zenlelio.WELVIREL.PiWeb { internal static class StubsAssembly { } }
