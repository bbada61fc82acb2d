namespace Infinity.Server.Controllers;

public record ErrorResult<T>(T Message);

public record ErrorResult<T1, T2>(T1 Message, T2 Detail);

public record OkResult<T>(T Message);
