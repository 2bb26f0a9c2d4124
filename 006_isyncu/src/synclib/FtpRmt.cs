using System;
using FenneRo;

namespace synclib
{
  internal class FtpRmt : RLocal
  {
    public FtpRmt(Folder f) : base(f) { }
  }
}
