// Starts the stand-in for the authorisation service (see AuthorizationServiceStub.cs).
using AuthorizationService.Stub;

AuthorizationServiceStub.Create().Run();
