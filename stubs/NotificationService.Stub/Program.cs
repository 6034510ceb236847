// Starts the stand-in for the notification service (see NotificationServiceStub.cs).
using NotificationService.Stub;

NotificationServiceStub.Create().Run();
