-- Sample database for the tests on PostgreSQL (run in the database sample_pg)
CREATE TABLE customers (id INT PRIMARY KEY, name VARCHAR(40));
CREATE TABLE orders (oid INT PRIMARY KEY, cust INT REFERENCES customers (id), item VARCHAR(40));
INSERT INTO customers VALUES (1, 'Ada'), (2, 'Bob');
INSERT INTO orders VALUES (10, 1, 'pen'), (11, 2, 'ink'), (12, 1, 'pad');
