// Starts the stand-in for the file service (see FileServiceStub.cs).
using FileService.Stub;

FileServiceStub.Create().Run();
