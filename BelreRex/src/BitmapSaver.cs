using System.IO;
using System.Drawing;

namespace BelreRex
{
    public class BitmapSaver
    {
        public static void SaveBitmapToFile(Image image, string szPath)
        {
            using (FileStream fs = File.Create(szPath))
            {
                byte[] fileBytes = SaveBitmapToBytes(image);
                fs.Write(fileBytes, 0, fileBytes.Length);
            }
        }
        public static byte[] SaveBitmapToBytes(Image image)
        {
            Bitmap picture = (Bitmap)image;

            //Всего байт в файле = 54 байта заголовка + размер зоны данных. 
            //В зоне данных хранятся строки изображения, каждая строка дополнена в конце так, 
            //что заканчивается на границе двойного слова (то есть кратно 4 байтам). 
            //Размер файла
            int nFileSize = 54 + (picture.Height) * ((3 * (picture.Width) + 3) & ~3);

            byte[] pbBitmap = new byte[(nFileSize)];

            //Заполняем заголовочную часть: 
            pbBitmap[0] = 0x42; //тип файла - bmp 
            pbBitmap[1] = 0x4D; //BM 
            pbBitmap[2] = (byte)(nFileSize); //полный размер файла 
            pbBitmap[3] = (byte)(nFileSize >> 8); //пошли старшие байты числа - естественным порядком! 
            pbBitmap[4] = (byte)(nFileSize >> 16);
            pbBitmap[5] = (byte)(nFileSize >> 24);
            pbBitmap[10] = 54; //сколько занимает заголовок 
            pbBitmap[14] = 40; //сколько байт занимает вторая часть заголовка 
            pbBitmap[18] = (byte)(picture.Width); //w - ширина картинки 
            pbBitmap[19] = (byte)((picture.Width) >> 8);
            pbBitmap[20] = (byte)((picture.Width) >> 16);
            pbBitmap[21] = (byte)((picture.Width) >> 24);
            pbBitmap[22] = (byte)(picture.Height); //h - высота картинки 
            pbBitmap[23] = (byte)((picture.Height) >> 8);
            pbBitmap[24] = (byte)((picture.Height) >> 16);
            pbBitmap[25] = (byte)((picture.Height) >> 24);
            pbBitmap[26] = 1; //всегда пишем 1 - число плоскостей 
            pbBitmap[28] = 24; //количество бит на пиксел 
            //остальное — нули 
            pbBitmap[34] = (byte)(nFileSize - 54); //количество байт данных 
            pbBitmap[35] = (byte)((nFileSize - 54) >> 8);
            pbBitmap[36] = (byte)((nFileSize - 54) >> 16);
            pbBitmap[37] = (byte)((nFileSize - 54) >> 24);
            //Собственно, заполняем данные 
            //Обратите внимание: мы записываем строки в обратном порядке 

            int nIndex = 54;
            for (int nHeight = (picture.Height - 1); nHeight >= 0; nHeight--)
            {
                for (int nWidth = 0; nWidth < (picture.Width); nWidth++, nIndex += 3)
                {
                    int nPixel = picture.GetPixel(nWidth, nHeight).ToArgb();
                    pbBitmap[nIndex] = (byte)(nPixel);
                    pbBitmap[nIndex + 1] = (byte)(nPixel >> 8);
                    pbBitmap[nIndex + 2] = (byte)(nPixel >> 16);
                }
                
                //а вот тут дополняем, если нужно, строку до размера, кратного 4 
                int nMod = (picture.Width) * 3 % 4;
                if (nMod != 0)
                    nIndex += 4 - nMod;
            }
            return pbBitmap;
        }
    }
}
