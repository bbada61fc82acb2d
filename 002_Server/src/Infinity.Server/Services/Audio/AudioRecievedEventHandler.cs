namespace Infinity.Server.Services.Audio;

public delegate void AudioRecievedEventHandler(int channelNumber, byte[] data);
