CREATE TABLE NhanVien (MaNhanVien int PRIMARY KEY, HoTen nvarchar(100))
GO
CREATE TABLE hinh_anh (MaNhanVien int, HinhAnh varbinary(8000), FingerIndex int, IndexingValue int)
GO
CREATE PROCEDURE Dang_Ky_hinh_anh AS SELECT MaNhanVien, HinhAnh, FingerIndex, IndexingValue FROM hinh_anh
GO
