namespace synclib
{
  /// <summary>
  /// One queued transfer or delete, handed to a pool thread.
  /// </summary>
  public class ThreadInfo
  {
    public Iface myrmt;
    public string lclpath;
    public string rmtpath;
    public Folder f;
    public bool isdown;
    public Finfo finfo;
    public bool isdelete;
    public bool exists;

    public ThreadInfo(Iface myrmt, string lclpath, string rmtpath, Folder f, bool isdown, Finfo finfo, bool isdelete, bool exists)
    {
      this.myrmt = myrmt;
      this.lclpath = lclpath;
      this.rmtpath = rmtpath;
      this.f = f;
      this.isdown = isdown;
      this.finfo = finfo;
      this.isdelete = isdelete;
      this.exists = exists;
    }
  }
}
