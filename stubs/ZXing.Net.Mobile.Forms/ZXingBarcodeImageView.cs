namespace ZXing.Net.Mobile.Forms { }
